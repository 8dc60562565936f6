// Stand-in for the vendor CIU driver library: a channel card of the simulated unit, with DUT IF channels
// A and B and RRH channels A and B.
namespace Keysight.UXM.Platform.CIU
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using E7770CalFileLibrary;
    using Keysight.InstrumentServices.Common.Domain;

    public class CIUChannelCard : ICIUChannelCard
    {
        /// <summary>
        /// Factory calibration rows: MHz, UC gain, DC gain, LO power, LO detector target, cable target, loopback gain.
        /// </summary>
        private static readonly double[][] FactoryCalibration =
        {
            new[] { 100, 18.0, 14.0, 6.0, 1.30, 0.80, -12.0 },
            new[] { 4000, 17.2, 13.1, 6.5, 1.35, 0.77, -13.1 },
            new[] { 8000, 15.6, 11.8, 7.0, 1.40, 0.74, -14.6 },
            new[] { 13000, 13.1, 10.2, 8.0, 1.50, 0.70, -16.3 },
        };

        private double loAttenuation1;
        private double loAttenuation2;

        internal CIUChannelCard(CIUManagement unit, byte boardId, string serial, bool factoryCalibrated)
        {
            this.Unit = unit;
            this.BoardId = boardId;
            this.Serial = serial;
            this.Channels = new ICIUChannel[]
            {
                new CIUDUTIFChannel(this, Channel.A, this.CreateCalibration(Channel.A, factoryCalibrated)),
                new CIUDUTIFChannel(this, Channel.B, this.CreateCalibration(Channel.B, factoryCalibrated)),
                new CIURRHChannel(this, Channel.A),
                new CIURRHChannel(this, Channel.B),
            };
        }

        public event EventHandler ClockStatusChanged;

        public CIUManagement Unit { get; }

        public byte BoardId { get; }

        public string Serial { get; }

        public string HwVersion => "3";

        public string HwRevision => "2";

        public string FWRevision => "2.7.1";

        public string FpgaVersion => "1.9";

        public ICIULoCard LOCard { get; private set; }

        public ICIUChannel[] Channels { get; }

        public Dictionary<ChannelCardTrigger, (BncTrigger Bnc, bool Duplex)> BncTriggerMappings { get; } = new Dictionary<ChannelCardTrigger, (BncTrigger, bool)>();

        public bool BncTriggersEnabled { get; private set; }

        public bool BncTriggerOffset { get; private set; }

        public Dictionary<ChannelCardTrigger, bool> TestTriggers { get; } = new Dictionary<ChannelCardTrigger, bool>();

        /// <summary>
        /// Gets the LO detector level in V: none without a tuned LO, falling as the LO attenuators rise.
        /// </summary>
        internal double LoDetectorLevel => this.LOCard == null || this.LOCard.FrequencyHz == 0
            ? 0
            : Math.Max(0, 2.5 - 0.05 * (this.loAttenuation1 + this.loAttenuation2));

        public void SetLoOptions(ref ICIULoCard loCard)
        {
            this.Call();
            this.LOCard = loCard;
            this.ClockStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public void QueryADC(ChannelCardADC adc, out double value)
        {
            this.Call();
            value = this.LoDetectorLevel;
        }

        public void QueryLOAttenuation(out double attenuation1, out double attenuation2)
        {
            this.Call();
            attenuation1 = this.loAttenuation1;
            attenuation2 = this.loAttenuation2;
        }

        public void ApplyLOAttenuation(double attenuation1, double attenuation2)
        {
            this.Call();
            this.loAttenuation1 = attenuation1;
            this.loAttenuation2 = attenuation2;
        }

        public void ConfigureBncTriggerMapping(BncTrigger trigger, ChannelCardTrigger channelCardTrigger, bool duplex)
        {
            this.Call();
            this.BncTriggerMappings[channelCardTrigger] = (trigger, duplex);
        }

        public void ConfigureBncTriggers(bool enable, bool offset)
        {
            this.Call();
            this.BncTriggersEnabled = enable;
            this.BncTriggerOffset = offset;
        }

        public void TestTrigger(ChannelCardTrigger trigger, bool state)
        {
            this.Call();
            this.TestTriggers[trigger] = state;
        }

        internal void Call([CallerMemberName] string member = null) => this.Unit.Call($"card {this.BoardId} {member}");

        private CIUChannelCalibration CreateCalibration(Channel channel, bool factoryCalibrated)
        {
            // Each card and channel has its own factory figures; a card without factory calibration has none.
            double offset = 0.3 * (this.BoardId - 1) + 0.2 * (int)channel;
            var table = factoryCalibrated
                ? FactoryCalibration.Select(r => new[] { r[0], r[1] + offset, r[2] + offset, r[3], r[4], r[5], r[6] - offset }).ToArray()
                : new double[0][];
            return new CIUChannelCalibration(this, factoryCalibrated ? CalFileFormatVersion.V3 : CalFileFormatVersion.V2, table);
        }
    }
}
