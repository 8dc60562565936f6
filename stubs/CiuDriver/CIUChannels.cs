// Stand-in for the vendor CIU driver library: the DUT IF and RRH channels of a simulated channel card,
// their calibration memory and frequency plan.
namespace Keysight.UXM.Platform.CIU
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using E7770CalFileLibrary;
    using Keysight.InstrumentServices.Common.Domain;

    public abstract class CIUChannel : ICIUChannel
    {
        /// <summary>
        /// The lowest supply voltage at which RF paths switch on.
        /// </summary>
        public const double ExpectedVoltage = 11.4;

        protected CIUChannel(CIUChannelCard card, Channel id, ChannelInterfaceType type)
        {
            this.Card = card;
            this.Id = id;
            this.Type = type;
        }

        public Channel Id { get; }

        public ChannelInterfaceType Type { get; }

        public ICIUChannelCard ParentChannelCard => this.Card;

        public bool PowerApplied { get; private set; }

        public bool RFPathsEnabled { get; private set; }

        /// <summary>
        /// Gets or sets the supply voltage the channel's RF paths see.
        /// </summary>
        public double SupplyVoltage { get; set; } = 12.0;

        internal CIUChannelCard Card { get; }

        public void PowerUp()
        {
            this.Call();
            this.PowerApplied = true;
        }

        public void PowerDown()
        {
            this.Call();
            this.PowerApplied = false;
            this.RFPathsEnabled = false;
        }

        public void ConfigureRFPaths(bool enable)
        {
            this.Call();
            if (enable && this.SupplyVoltage < ExpectedVoltage)
            {
                throw new CIUVoltageException($"{this.Type} channel {this.Id} RF path supply", this.SupplyVoltage, ExpectedVoltage);
            }

            this.RFPathsEnabled = enable;
        }

        protected void Call([CallerMemberName] string member = null) => this.Card.Call($"{this.Type} {this.Id} {member}");
    }

    public class CIUDUTIFChannel : CIUChannel, ICIUDUTIFChannel
    {
        private readonly CIUChannelCalibration calibration;
        private readonly Dictionary<UpDownPowerGainControl, double> adjustments = new Dictionary<UpDownPowerGainControl, double>();

        internal CIUDUTIFChannel(CIUChannelCard card, Channel id, CIUChannelCalibration calibration)
            : base(card, id, ChannelInterfaceType.RfPathIF)
        {
            this.calibration = calibration;
        }

        public bool IFDaughterBoardFitted { get; set; } = true;

        public (Connector In, Connector Out, ConnectionOption[] Options) UpPath { get; private set; }

        public (Connector In, Connector Out, ConnectionOption[] Options) DownPath { get; private set; }

        public ChannelCardTrigger? DuplexTrigger { get; private set; }

        public int LoopbackTempCompensation { get; private set; }

        /// <summary>
        /// LO 10300 MHz below 8.8 GHz, else 13500 MHz; the 2.8 GHz lowpass while the source frequency (LO - target) is below 2.8 GHz.
        /// </summary>
        public void GetFrequencyPlanInformation(uint frequency, out IFrequencyPlan frequencyPlan)
        {
            this.Call();
            uint lo = frequency < 8800 ? 10300u : 13500u;
            var filter = (long)lo - frequency < 2800 ? ConnectionOption.Lowpass2_8GHz : ConnectionOption.Bypass2_8GHz;
            frequencyPlan = new FrequencyPlan(lo, new[] { filter }, new[] { filter });
        }

        /// <summary>
        /// A path from RfIn is the up-converter's, any other the down-converter's.
        /// </summary>
        public void SetRFPath(Connector input, Connector output, params ConnectionOption[] options)
        {
            this.Call();
            if (input == Connector.RfIn)
            {
                this.UpPath = (input, output, options);
            }
            else
            {
                this.DownPath = (input, output, options);
            }
        }

        public void ChangeRFPathOptions(bool upConverter, params ConnectionOption[] options)
        {
            this.Call();
            if (upConverter)
            {
                this.UpPath = (this.UpPath.In, this.UpPath.Out, options);
            }
            else
            {
                this.DownPath = (this.DownPath.In, this.DownPath.Out, options);
            }
        }

        public void ConfigureIFInOutDuplexTrigger(ChannelCardTrigger trigger)
        {
            this.Call();
            this.DuplexTrigger = trigger;
        }

        public void GetCalibrationData(out ICIUChannelCalibration calibration)
        {
            this.Call();
            calibration = this.calibration;
        }

        public void QueryABUSADC(ABUSMeasurements measurement, out double value)
        {
            this.Call();
            bool on = this.PowerApplied && this.RFPathsEnabled;
            switch (measurement)
            {
                case ABUSMeasurements.LO_UP_DET1:
                case ABUSMeasurements.LO_UP_DET2:
                case ABUSMeasurements.LO_DN_DET1:
                case ABUSMeasurements.LO_DN_DET2:
                    value = on ? this.Card.LoDetectorLevel : 0;
                    break;
                case ABUSMeasurements.LoopbackPowerAdc:
                    bool loopback = on && this.UpPath.Options?.Contains(ConnectionOption.BypassedPath) == true;
                    value = this.LoopbackTempCompensation * (loopback ? 0.2 : 0.01);
                    break;
                default:
                    // The signal detectors read less as the up-converter attenuation rises.
                    value = on ? 4.0 - this.Adjustment(UpDownPowerGainControl.UpConverterAtt) / 100 : 0;
                    break;
            }
        }

        public void ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl control, double value)
        {
            this.Call();
            this.adjustments[control] = value;
        }

        public void ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl control, double value, AttenuationQuantity quantity)
        {
            this.Call();
            this.adjustments[control] = value;
        }

        public void QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl control, out double value, AttenuationQuantity quantity)
        {
            this.Call();
            value = this.Adjustment(control);
        }

        public void ApplyLoopbackDetectorTempCompensation(int value)
        {
            this.Call();
            this.LoopbackTempCompensation = value;
        }

        private double Adjustment(UpDownPowerGainControl control) => this.adjustments.TryGetValue(control, out double value) ? value : 0;
    }

    public class CIURRHChannel : CIUChannel, ICIURRHChannel
    {
        internal CIURRHChannel(CIUChannelCard card, Channel id)
            : base(card, id, ChannelInterfaceType.RemoteRadio)
        {
        }

        public event EventHandler<CIUHotSwapEventArgs> HotSwap;

        public (bool Enabled, ChannelCardTrigger Trigger, bool Duplex) AmplitudeTrigger { get; private set; }

        public void EnableAmplitudeTrigger(bool enable, ChannelCardTrigger trigger, bool duplex)
        {
            this.Call();
            this.AmplitudeTrigger = (enable, trigger, duplex);
        }

        /// <summary>
        /// A remote radio head is plugged into or pulled from the channel.
        /// </summary>
        public void SwapHead(bool swapped) => this.HotSwap?.Invoke(this, new CIUHotSwapEventArgs(swapped));
    }

    /// <summary>
    /// The calibration memory of a DUT IF channel: its factory table and the set last loaded from flash.
    /// </summary>
    public class CIUChannelCalibration : ICIUChannelCalibration
    {
        private readonly CIUChannelCard card;

        internal CIUChannelCalibration(CIUChannelCard card, CalFileFormatVersion format, double[][] table)
        {
            this.card = card;
            this.Format = format;
            this.Table = table;
        }

        public FileSystemLocation? Location { get; private set; }

        public CalFileFormatVersion Format { get; }

        public IReadOnlyList<double[]> Table { get; }

        public string LoadedSet { get; internal set; }

        public void SetLocation(FileSystemLocation location)
        {
            this.card.Call();
            this.Location = location;
        }
    }

    public class FrequencyPlan : IFrequencyPlan
    {
        public FrequencyPlan(uint loFrequencyMHz, ConnectionOption[] txPathOptions, ConnectionOption[] rxPathOptions)
        {
            this.LOFrequencyMHz = loFrequencyMHz;
            this.TxPathOptions = txPathOptions;
            this.RxPathOptions = rxPathOptions;
        }

        public uint LOFrequencyMHz { get; }

        public ConnectionOption[] TxPathOptions { get; }

        public ConnectionOption[] RxPathOptions { get; }
    }
}
