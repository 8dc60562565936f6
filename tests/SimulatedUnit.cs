using System;
using System.IO;
using System.Reflection;
using Keysight.InstrumentServices.CiuDriverWrapper.Calibration;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.UXM.Platform.CIU;
using Xunit;
using Connector = Keysight.InstrumentServices.Common.Domain.Connector;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keysight.InstrumentServices.CiuDriverWrapper.Tests
{
    /// <summary>
    /// Installs the DDS table where the library reads it, once for all tests.
    /// </summary>
    public sealed class DdsTableFixture
    {
        public DdsTableFixture()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "DdsConfig.txt"), SimulatedUnit.DdsFolder + "DdsConfig.txt", true);
        }
    }

    [CollectionDefinition("Unit")]
    public sealed class UnitCollection : ICollectionFixture<DdsTableFixture>
    {
    }

    /// <summary>
    /// The configuration of the stand-in unit as a host writes it, and access to its simulated parts.
    /// </summary>
    public static class SimulatedUnit
    {
        /// <summary>
        /// All components of one process share one address: the driver is bound to the first client name.
        /// </summary>
        public const string Address = "localhost";

        /// <summary>
        /// The folder the library reads the DDS table from, as it computes it.
        /// </summary>
        public static readonly string DdsFolder = (string)typeof(DdsCalibration).GetField("DdsConfigFilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public static Ciu Configuration(bool dutIfCard2 = false, int card2Id = 2)
        {
            var ciu = new Ciu(Address);
            ciu.LoCards.Add(new LoCard { Id = 1, Channel = 1, NominalFrequencyMhz = 10300 });
            ciu.LoCards.Add(new LoCard { Id = 2, Channel = 1, NominalFrequencyMhz = 10300 });
            ciu.ChannelCards.Add(Card(1, ciu.LoCards[0], false));
            ciu.ChannelCards.Add(Card(card2Id, ciu.LoCards[1], dutIfCard2));
            foreach (var id in new[] { "CIU_1A_IF", "CIU_1B_IF", "CIU_1A_TX", "CIU_1A_RX", "CIU_2A_IF", "CIU_2B_IF" })
            {
                ciu.Connectors.Add(Port(id));
            }

            return ciu;
        }

        public static CiuComponent Open(bool dutIfCard2 = false)
        {
            var component = new CiuComponent(Configuration(dutIfCard2));
            component.Open();
            Assert.True(component.IsConnected);
            return component;
        }

        public static Connector Port(string id) => new Connector { Id = id, Type = ConnectorType.Ciu };

        public static CIUDUTIFChannel DutIf(this CiuComponent component, int card, Channel channel)
            => (CIUDUTIFChannel)component.FindChannel<ICIUDUTIFChannel>(new CiuChannel(card, channel));

        public static CIURRHChannel Rrh(this CiuComponent component, int card, Channel channel)
            => (CIURRHChannel)component.FindChannel<ICIURRHChannel>(new CiuChannel(card, channel));

        public static CIUChannelCard Card(this CiuComponent component, int card) => (CIUChannelCard)component.DutIf(card, Channel.A).ParentChannelCard;

        public static (double, double) LoAttenuation(this CiuComponent component, int card)
        {
            component.Card(card).QueryLOAttenuation(out double att1, out double att2);
            return (att1, att2);
        }

        private static ChannelCard Card(int id, LoCard lo, bool dutIf)
        {
            var card = new ChannelCard { Id = id, LoSource = lo, DutIF = dutIf };
            card.Channels.Add(new CiuChannel(id, Channel.A));
            card.Channels.Add(new CiuChannel(id, Channel.B));
            return card;
        }
    }
}
