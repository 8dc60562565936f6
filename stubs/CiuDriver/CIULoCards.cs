// Stand-in for the vendor CIU driver library: the LO cards of the simulated unit. A card's clock locks
// once it is tuned.
namespace Keysight.UXM.Platform.CIU
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Keysight.InstrumentServices.Common.Domain;

    public class CIULoCard : ICIULoCard
    {
        private readonly CIUManagement unit;
        private readonly Dictionary<LoOscillator, (uint Min, uint Max)> ranges;

        internal CIULoCard(CIUManagement unit, LoCard data, string serial, Dictionary<LoOscillator, (uint, uint)> ranges)
        {
            this.unit = unit;
            this.Data = data;
            this.Serial = serial;
            this.ranges = ranges;
        }

        public event EventHandler<LOClockStatusArgs> ClockStatusChanged;

        public LoCard Data { get; }

        public string Serial { get; }

        public string FWRevision => "1.3.0";

        public double FrequencyHz { get; private set; }

        public uint FrequencyMHz => (uint)(this.FrequencyHz / 1e6);

        public LoOscillator SelectedLO { get; private set; }

        public bool ClockLocked { get; private set; }

        public uint GetLOMinimumFrequencyMHz(LoOscillator oscillator)
        {
            this.Call();
            return this.ranges[oscillator].Min;
        }

        public uint GetLOMaximumFrequencyMHz(LoOscillator oscillator)
        {
            this.Call();
            return this.ranges[oscillator].Max;
        }

        public void Configure(LoOscillator oscillator, uint frequencyMHz)
        {
            this.Call();
            this.Tune(oscillator, frequencyMHz * 1e6);
        }

        protected void Tune(LoOscillator oscillator, double frequencyHz)
        {
            this.SelectedLO = oscillator;
            this.FrequencyHz = frequencyHz;
            this.ClockLocked = true;
            this.ClockStatusChanged?.Invoke(this, new LOClockStatusArgs(true));
        }

        protected void Call([CallerMemberName] string member = null) => this.unit.Call($"LO {this.Data.Id} {member}");
    }

    public class CIUDDSLOSource : CIULoCard, ICIUDDSLOSource
    {
        internal CIUDDSLOSource(CIUManagement unit, LoCard data, string serial, Dictionary<LoOscillator, (uint, uint)> ranges)
            : base(unit, data, serial, ranges)
        {
        }

        public DDSCalibrationStatus CalibrationStatus { get; set; }

        public int HWRevision => 2;

        public string BoardRevision => "B";

        public double Power { get; private set; }

        public double Attenuator1 { get; private set; }

        public double Attenuator2 { get; private set; }

        public void Configure(LoOscillator oscillator, ulong frequencyHz, double power, double attenuation1, double attenuation2)
        {
            this.Call();
            this.Power = power;
            this.Attenuator1 = attenuation1;
            this.Attenuator2 = attenuation2;
            this.Tune(oscillator, frequencyHz);
        }
    }
}
