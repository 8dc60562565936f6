namespace Keysight.InstrumentServices.CiuDriverWrapper.Example
{
    using System;
    using System.Diagnostics;
    using Keysight.InstrumentServices.Abstractions;
    using Keysight.InstrumentServices.Common.Domain;

    /// <summary>
    /// Plays the host's part: configures the unit, opens it, converts one IF connector and closes it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example against the unit at the address given as the first argument, or this machine.
        /// </summary>
        /// <param name="args">The unit address, optionally.</param>
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            var ciu = new Ciu(args.Length > 0 ? args[0] : "localhost");
            ciu.LoCards.Add(new LoCard { Id = 1, Channel = 1, NominalFrequencyMhz = 10300 });
            ciu.LoCards.Add(new LoCard { Id = 2, Channel = 1, NominalFrequencyMhz = 10300 });
            for (int id = 1; id <= 2; id++)
            {
                var card = new ChannelCard { Id = id, LoSource = ciu.LoCards[id - 1] };
                card.Channels.Add(new CiuChannel(id, Channel.A));
                card.Channels.Add(new CiuChannel(id, Channel.B));
                ciu.ChannelCards.Add(card);
            }

            var ifPort = new Connector { Id = "CIU_1A_IF", Type = ConnectorType.Ciu };
            ciu.Connectors.Add(ifPort);
            ciu.Connectors.Add(new Connector { Id = "CIU_1A_TX", Type = ConnectorType.Ciu });

            using ICiuComponent component = new CiuComponent(ciu);
            component.StateChanged += (sender, e) => Console.WriteLine($"State: {e.State} {e.Message}");
            component.Open();

            component.Configure(ifPort, Direction.UpConversion, 8e9, 0, 0);
            Console.WriteLine($"Source frequency: {component.GetInputFrequency(ifPort, Direction.UpConversion, 8e9)} Hz");
            Console.WriteLine($"Up-conversion gain: {component.GetGains(ifPort, Direction.UpConversion, 8e9, 0)} dB");
            Console.WriteLine($"Down-conversion gain: {component.GetGains(ifPort, Direction.DownConversion, 8e9, -20)} dB");
            component.Close();
        }
    }
}
