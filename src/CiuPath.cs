namespace Keysight.InstrumentServices.CiuDriverWrapper
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   
   using Keysight.InstrumentServices.Common.Domain;
   using Keysight.UXM.Platform.CIU;
   using Connector = Keysight.UXM.Platform.CIU.Connector;


   /// <summary>
   /// CIU path from a source to a destination
   /// NOTE: combination of frequency and option guarantee uniqueness
   /// </summary>
   public class CiuPath : IEquatable<CiuPath>, ICloneable
   {
      /// <summary>
      /// LO frequency
      /// </summary>
      public uint LOFrequency { get; private set; }

      /// <summary>
      /// Instrument channel and port
      /// </summary>
      public CiuChannel Channel { get; private set; }

      /// <summary>
      /// Input to CIU
      /// </summary>
      public Connector In { get; private set; }

      /// <summary>
      /// Output of CIU
      /// </summary>
      public Connector Out { get; private set; }

      /// <summary>
      /// CIU available options
      /// </summary>
      public ConnectionOption[] Options { get;  private set; }


      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="channel">Instrument channel and port</param>
      /// <param name="LOFrequency">LO frequency to be used</param>
      /// <param name="inPort">CIU input</param>
      /// <param name="outPort">CIU output</param>
      /// <param name="options">any CIU options</param>
      public CiuPath(CiuChannel channel, uint LOFrequency, Connector inPort, Connector outPort, params ConnectionOption[] options )
      {
         // A null options array is rejected here; an empty array is valid and means no options.
         if (options == null)
            throw new ArgumentNullException("options", "CIU path options is null.");
         // LOFrequency is unsigned, so this only rejects zero, and zero is allowed when
         // CouplerEnabled or NoChange is present.
         if (LOFrequency <= 0 && !options.Contains(ConnectionOption.CouplerEnabled) && !options.Contains(ConnectionOption.NoChange))
            throw new ArgumentOutOfRangeException("LOFrequency", "LO frequency is less than or equal to zero.");

         this.Channel = channel;
         this.LOFrequency = LOFrequency;
         this.In = inPort;
         this.Out = outPort;
         // The caller's array is kept, not copied, so later edits to it change this path.
         this.Options = options;
      }


      /// <summary>
      /// Checks if the options contains the option.
      /// </summary>
      /// <param name="option"></param>
      /// <returns></returns>
      public bool Has( ConnectionOption option )
      {
         return Options.Contains( option );
      }


      /// <summary>
      /// Adds an option.
      /// </summary>
      /// <param name="option"></param>
      public void Add( ConnectionOption option )
      {
         // Add ignores an option already present, so the array holds no duplicates through this
         // method.
         if (!Has( option ))
         {
            var adjOptions = Options.ToList();
            adjOptions.Add( option );
            Options = adjOptions.ToArray();
         }
      }


      /// <summary>
      /// Removes an option
      /// </summary>
      /// <param name="option"></param>
      public void Remove( ConnectionOption option )
      {
         if (Has( option ))
         {
            var adjOptions = Options.ToList();
            // List.Remove drops only the first match, so a duplicate passed in through the
            // constructor would survive.
            adjOptions.Remove( option );
            Options = adjOptions.ToArray();
         }
      }


      public void Replace(ConnectionOption oldOption, ConnectionOption option)
      {
            // IndexOf returns -1 when oldOption is absent, which makes the indexer throw
            // IndexOutOfRangeException; only the first match is replaced, and in place.
            Options[Array.IndexOf(Options, oldOption)] = option;       
      }


      /// <summary>
      /// Creates a clone of the path.
      /// </summary>
      /// <returns></returns>
      public CiuPath Clone()
      {
         // MemberwiseClone shares the Options array, so it is copied here to keep edits on the
         // clone from reaching the original.
         var clone = MemberwiseClone() as CiuPath;
         var options = new ConnectionOption[Options.Length];
         Options.CopyTo( options, 0 );
         clone.Options = options;
         return clone;
      }
      object ICloneable.Clone()
      {
         return Clone();
      }


      public override string ToString()
         => string.Format("{0} >> RF path ({1} -> {2}) using {{{3}}}", Channel, In, Out, string.Join(", ", Options));


      public bool Equals(CiuPath other)
      {
         // LOFrequency is not compared, and option order is ignored: {A, B} equals {B, A}, while
         // {A, A} does not equal {A, B}.
         return
              other != null &&
              In == other.In && Out == other.Out &&
              Channel.Equals(other.Channel) &&
              Options.OrderBy(o => o).SequenceEqual(other.Options.OrderBy(o => o));
      }

      public override bool Equals(object obj) => Equals(obj as CiuPath);

      /// <summary>
      /// The options are summed so that order does not change the hash, matching Equals; for
      /// example {A, B} and {B, A} give the same sum.
      /// </summary>
      public override int GetHashCode()
      {
         int hash = 23;
         hash = hash * 31 + Channel.GetHashCode();
         hash = hash * 31 + In.GetHashCode();
         hash = hash * 31 + Out.GetHashCode();
         int optionsHash = 0;
         foreach (var opt in Options)
            optionsHash += opt.GetHashCode();
         hash = hash * 31 + optionsHash;

         return hash;
      }
   }
}
