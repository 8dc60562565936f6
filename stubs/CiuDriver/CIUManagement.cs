// Stand-in for the vendor CIU driver library: a session on the simulated unit. Enumeration finds two
// channel cards and two LO cards; a closed session answers every call with a VisaException.
namespace Keysight.UXM.Platform.CIU
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Keysight.InstrumentServices.Common.Domain;

    public class CIUManagement : ICIUManagement
    {
        private readonly CIUDriver driver;
        private bool open = true;

        internal CIUManagement(CIUDriver driver, string address)
        {
            this.driver = driver;
            this.Address = address;
        }

        public event EventHandler TemperatureAlert;

        public event EventHandler FanAlert;

        public string Address { get; }

        public string Serial => "SIM-CIU-0001";

        public string FWRevision => "4.2.0";

        public ICIUChannelCard[] ChannelCards { get; private set; }

        public ICIULoCard[] LoCards { get; private set; }

        public bool BncTriggersEnabled { get; private set; }

        public Dictionary<BncTrigger, TriggerDirection> BncTriggerDirections { get; } = new Dictionary<BncTrigger, TriggerDirection>();

        public void EnumerateHardware()
        {
            this.Call();
            if (CIUDriver.FirmwareMismatch)
            {
                throw new CIUFWMismatchException("Channel card firmware does not match the unit firmware; reboot the unit.");
            }

            var ddsRanges = new Dictionary<LoOscillator, (uint, uint)> { [LoOscillator.DDS] = (10000, 14000) };
            var loRanges = new Dictionary<LoOscillator, (uint, uint)> { [LoOscillator.OP1] = (9000, 11000), [LoOscillator.OP2] = (13500, 13500) };
            this.LoCards = new ICIULoCard[]
            {
                new CIUDDSLOSource(this, new LoCard { Id = 1, Channel = 1 }, "LO-DDS-0101", ddsRanges),
                new CIULoCard(this, new LoCard { Id = 2, Channel = 1 }, "LO-0202", loRanges),
            };
            this.ChannelCards = new ICIUChannelCard[]
            {
                new CIUChannelCard(this, 1, "CC-1001", true),
                new CIUChannelCard(this, 2, "0", false),
            };
        }

        public void EnableBncTriggers(bool enable)
        {
            this.Call();
            this.BncTriggersEnabled = enable;
        }

        public void ConfigureBncTrigger(BncTrigger trigger, TriggerDirection direction)
        {
            this.Call();
            this.BncTriggerDirections[trigger] = direction;
        }

        /// <summary>
        /// Reboots the unit: a firmware mismatch is cleared and the session is lost.
        /// </summary>
        public void ForceUnitReboot(bool wait, uint timeout)
        {
            this.Call();
            CIUDriver.FirmwareMismatch = false;
            this.open = false;
        }

        public void Dispose()
        {
            if (this.open)
            {
                this.driver.Log($"{this.Address} Dispose()");
                this.open = false;
            }
        }

        /// <summary>
        /// The unit's temperature monitor reports a temperature out of range.
        /// </summary>
        public void RaiseTemperatureAlert() => this.TemperatureAlert?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The unit's fan monitor reports a fan below nominal speed.
        /// </summary>
        public void RaiseFanAlert() => this.FanAlert?.Invoke(this, EventArgs.Empty);

        internal void Call([CallerMemberName] string member = null)
        {
            if (!this.open)
            {
                throw new VisaException($"The session to {this.Address} is closed ({member}).");
            }

            this.driver.Log($"{this.Address} {member}");
        }
    }
}
