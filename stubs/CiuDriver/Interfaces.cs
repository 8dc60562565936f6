// Stand-in for the vendor CIU driver library: the interfaces of the driver, the unit and its cards and channels.
namespace Keysight.UXM.Platform.CIU
{
    using System;
    using E7770CalFileLibrary;
    using Keysight.InstrumentServices.Common.Domain;

    /// <summary>
    /// The driver: opens sessions on units.
    /// </summary>
    public interface ICIUDriver : IDisposable
    {
        ICIUManagement CreateInstance(string address);

        void RemoveInstance(ICIUManagement instance);

        void ForceUnitReboot(string address, uint timeout);
    }

    /// <summary>
    /// A session on one unit.
    /// </summary>
    public interface ICIUManagement : IDisposable
    {
        event EventHandler TemperatureAlert;

        event EventHandler FanAlert;

        string Address { get; }

        string Serial { get; }

        string FWRevision { get; }

        ICIUChannelCard[] ChannelCards { get; }

        ICIULoCard[] LoCards { get; }

        void EnumerateHardware();

        void EnableBncTriggers(bool enable);

        void ConfigureBncTrigger(BncTrigger trigger, TriggerDirection direction);

        void ForceUnitReboot(bool wait, uint timeout);
    }

    /// <summary>
    /// A channel card of the unit.
    /// </summary>
    public interface ICIUChannelCard
    {
        event EventHandler ClockStatusChanged;

        byte BoardId { get; }

        string Serial { get; }

        string HwVersion { get; }

        string HwRevision { get; }

        string FWRevision { get; }

        string FpgaVersion { get; }

        ICIULoCard LOCard { get; }

        ICIUChannel[] Channels { get; }

        void SetLoOptions(ref ICIULoCard loCard);

        void QueryADC(ChannelCardADC adc, out double value);

        void QueryLOAttenuation(out double attenuation1, out double attenuation2);

        void ApplyLOAttenuation(double attenuation1, double attenuation2);

        void ConfigureBncTriggerMapping(BncTrigger trigger, ChannelCardTrigger channelCardTrigger, bool duplex);

        void ConfigureBncTriggers(bool enable, bool offset);

        void TestTrigger(ChannelCardTrigger trigger, bool state);
    }

    /// <summary>
    /// A channel of a channel card.
    /// </summary>
    public interface ICIUChannel
    {
        Channel Id { get; }

        ChannelInterfaceType Type { get; }

        ICIUChannelCard ParentChannelCard { get; }

        bool PowerApplied { get; }

        bool RFPathsEnabled { get; }

        void PowerUp();

        void PowerDown();

        void ConfigureRFPaths(bool enable);
    }

    /// <summary>
    /// The DUT IF channel: up- and down-converter paths.
    /// </summary>
    public interface ICIUDUTIFChannel : ICIUChannel
    {
        bool IFDaughterBoardFitted { get; }

        void GetFrequencyPlanInformation(uint frequency, out IFrequencyPlan frequencyPlan);

        void SetRFPath(Connector input, Connector output, params ConnectionOption[] options);

        void ChangeRFPathOptions(bool upConverter, params ConnectionOption[] options);

        void ConfigureIFInOutDuplexTrigger(ChannelCardTrigger trigger);

        void GetCalibrationData(out ICIUChannelCalibration calibration);

        void QueryABUSADC(ABUSMeasurements measurement, out double value);

        void ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl control, double value);

        void ApplyUpDownConverterPowerGainAdjustment(UpDownPowerGainControl control, double value, AttenuationQuantity quantity);

        void QueryUpDownConverterPowerGainAdjustment(UpDownPowerGainControl control, out double value, AttenuationQuantity quantity);

        void ApplyLoopbackDetectorTempCompensation(int value);
    }

    /// <summary>
    /// The remote radio head channel.
    /// </summary>
    public interface ICIURRHChannel : ICIUChannel
    {
        event EventHandler<CIUHotSwapEventArgs> HotSwap;

        void EnableAmplitudeTrigger(bool enable, ChannelCardTrigger trigger, bool duplex);
    }

    /// <summary>
    /// An LO card.
    /// </summary>
    public interface ICIULoCard
    {
        event EventHandler<LOClockStatusArgs> ClockStatusChanged;

        LoCard Data { get; }

        string Serial { get; }

        string FWRevision { get; }

        double FrequencyHz { get; }

        uint FrequencyMHz { get; }

        LoOscillator SelectedLO { get; }

        bool ClockLocked { get; }

        uint GetLOMinimumFrequencyMHz(LoOscillator oscillator);

        uint GetLOMaximumFrequencyMHz(LoOscillator oscillator);

        void Configure(LoOscillator oscillator, uint frequencyMHz);
    }

    /// <summary>
    /// An LO card with a direct digital synthesizer.
    /// </summary>
    public interface ICIUDDSLOSource : ICIULoCard
    {
        DDSCalibrationStatus CalibrationStatus { get; }

        int HWRevision { get; }

        string BoardRevision { get; }

        void Configure(LoOscillator oscillator, ulong frequencyHz, double power, double attenuation1, double attenuation2);
    }

    /// <summary>
    /// The calibration memory of a DUT IF channel.
    /// </summary>
    public interface ICIUChannelCalibration
    {
        void SetLocation(FileSystemLocation location);
    }

    /// <summary>
    /// The LO frequency and path options for a target frequency.
    /// </summary>
    public interface IFrequencyPlan
    {
        uint LOFrequencyMHz { get; }

        ConnectionOption[] TxPathOptions { get; }

        ConnectionOption[] RxPathOptions { get; }
    }
}
