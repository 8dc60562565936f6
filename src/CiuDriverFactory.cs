namespace Keysight.InstrumentServices.CiuDriverWrapper
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;
   using System.Runtime.CompilerServices;

   using Keysight.InstrumentServices.Common.Domain;
   using Keysight.UXM.Platform.CIU;
   using Connector = Keysight.UXM.Platform.CIU.Connector;
   using Keysight.Uxm.Platform.Logging;

   /// <summary>
   /// Hands out one shared driver per process, bound to the first client that asks; all path
   /// builders below are stateless and only choose connectors.
   /// </summary>
   public class CiuDriverFactory
   {
      private readonly object _syncRoot = new object();
      private volatile CIUDriver driver;

      protected static TraceSource Logger = TraceManager.Create("CiuDriver");

      public ICIUDriver GetInstance(string client, params LoggingOptions[] logOptions)
      {
         // The lock makes the null check and the creation one step, so two first callers cannot
         // both build a driver.
         lock (_syncRoot)
         {
            if (driver is null)
            {
               // An empty or missing logging list is replaced by a one-element array holding the
               // default LoggingOptions value, so the driver always receives at least one entry.
               if (logOptions is null || !logOptions.Any())
               {
                  logOptions = new LoggingOptions[1];
               }

               // The first caller's client name is fixed for the life of this factory; later
               // callers must pass the same name.
               driver = new CIUDriver(client, logOptions)
               {
                  CheckNetworkConnectivity = true
               };
            }
            else if (!driver.ClientName.Equals(client, StringComparison.InvariantCulture))
            {
               // The name comparison is ordinal by culture-invariant rules and case-sensitive, so
               // "Client" and "client" count as different clients.
               throw new InvalidProgramException($"There can only be one instance of ICIUDriver - there is already another client instance ({driver.ClientName})");
            }
         }

         return driver;
      }

      /// <summary>
      /// Create the CIU path from a VNA port to an instrument port
      /// </summary>
      /// <param name="channel">VNA channel</param>
      /// <param name="loFreq">LO frequency</param>
      /// <param name="direction">direction of VNA signal with respect to instrument</param>
      /// <returns>CIU path with port mapping</returns>
      public CiuPath Create(CiuChannel channel, uint loFreq, Direction direction) => Create(channel, loFreq, direction, Enumerable.Empty<ConnectionOption>());

      /// <summary>
      /// Create the CIU path from a VNA port to an instrument port 
      /// </summary>
      /// <param name="channel">VNA channel</param>
      /// <param name="loFreq">LO frequency</param>
      /// <param name="direction">direction of VNA signal with respect to instrument</param>
      /// <param name="options">CIU connection option</param>
      /// <returns>CIU path with port mapping</returns>
      public CiuPath Create(CiuChannel channel, uint loFreq, Direction direction, params ConnectionOption[] options)
      {
         // ToDut routes analyzer port 3 into the instrument input; any other direction routes the
         // device port 1 back to analyzer port 4.
         if (direction == Direction.ToDut)
            return new CiuPath(channel, loFreq, Connector.VNA_PORT3, Connector.INA_IN_3_RF_IF1, options);
         else
            return new CiuPath(channel, loFreq, Connector.DUT_PORT_1, Connector.VNA_PORT4, options);
      }

      /// <summary>
      /// Create the CIU path from a VNA port to an instrument port
      /// </summary>
      /// <param name="channel">VNA channel</param>
      /// <param name="loFreq">LO frequency</param>
      /// <param name="direction">direction of VNA signal with respect to instrument</param>
      /// <param name="options">CIU connection options</param>
      /// <returns>CIU path with port mapping</returns>
      public CiuPath Create(CiuChannel channel, uint loFreq, Direction direction, IEnumerable<ConnectionOption> options) => Create(channel, loFreq, direction, options.ToArray());

      /// <summary>
      /// Create the CIU path from a VNA port to an DUT port
      /// </summary>
      /// <param name="channel">VNA channel</param>
      /// <param name="loFreq">LO frequency</param>
      /// <param name="direction">direction of VNA signal with respect to instrument</param>
      /// <returns>CIU path with port mapping</returns>
      public CiuPath CreateDut(CiuChannel channel, uint loFreq, Direction direction) => CreateDut(channel, loFreq, direction, Enumerable.Empty<ConnectionOption>());

      /// <summary>
      /// Create the CIU path from a VNA port to an DUT port
      /// </summary>
      /// <param name="channel">VNA channel</param>
      /// <param name="loFreq">LO frequency</param>
      /// <param name="direction">direction of VNA signal with respect to instrument</param>
      /// <param name="options">CIU connection option</param>
      /// <returns>CIU path with port mapping</returns>
      public CiuPath CreateDut(CiuChannel channel, uint loFreq, Direction direction, IEnumerable<ConnectionOption> options)
      {
         // ToDut routes analyzer port 3 out to device port 2; any other direction routes device
         // port 2 back to analyzer port 4.
         if (direction == Direction.ToDut)
            return new CiuPath(channel, loFreq, Connector.VNA_PORT3, Connector.DUT_PORT_2, options.ToArray());
         else
            return new CiuPath(channel, loFreq, Connector.DUT_PORT_2, Connector.VNA_PORT4, options.ToArray());
      }
   }
}
