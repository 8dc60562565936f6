namespace Keysight.InstrumentServices.Abstractions
{
    using System;
    using System.Collections.Generic;
    using Keysight.InstrumentServices.Common.Domain;

    /// <summary>
    /// A channel interface unit as the host program uses it.
    /// </summary>
    public interface ICiuComponent : IDisposable
    {
        /// <summary>
        /// Event raised when the state of the instrument changes.
        /// </summary>
        event InstrumentStateChangedEventHandler StateChanged;

        /// <summary>
        /// Event raised when the temperature goes out of the allowed range.
        /// </summary>
        event EventHandler TemperatureAlert;

        /// <summary>
        /// Event raised when the fan does not rotate at nominal speed.
        /// </summary>
        event EventHandler FanAlert;

        /// <summary>
        /// Event raised when a remote head is hot swapped.
        /// </summary>
        event EventHandler<RemoteRadioHeadHotSwapEventArgs> RrhHotSwapped;

        /// <summary>
        /// Event raised when the power of a remote head channel changes.
        /// </summary>
        event EventHandler<RemoteRadioChannelPowerChanged> RrhChannelPowerChanged;

        /// <summary>
        /// Gets a value indicating whether the CIU connection is open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the connectors of the CIU.
        /// </summary>
        IReadOnlyCollection<Connector> Connectors { get; }

        /// <summary>
        /// Gets the component configuration.
        /// </summary>
        Ciu Ciu { get; }

        /// <summary>
        /// Opens the CIU connection.
        /// </summary>
        void Open();

        /// <summary>
        /// Closes the CIU connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets a value indicating whether the signal of a connector is spectrum inverted.
        /// </summary>
        bool IsSpectrumInverted(Connector connector, Direction direction, double frequency);

        /// <summary>
        /// Configures a connector to up- or down-convert a signal.
        /// </summary>
        void Configure(Connector connector, Direction direction, double frequency, double power, double papr);

        /// <summary>
        /// Configures a connector to up- or down-convert a signal for a head port.
        /// </summary>
        void Configure(Connector connector, Direction direction, double frequency, double power, double papr, int headPort, string connectorPath);

        /// <summary>
        /// Gets the source frequency in Hz the conversion chain needs for a target frequency.
        /// </summary>
        double GetInputFrequency(Connector connector, Direction direction, double frequency);

        /// <summary>
        /// Gets the overall gain of a connector in dB.
        /// </summary>
        double GetGains(Connector connector, Direction direction, double frequency, double power);

        /// <summary>
        /// Gets the LO connection of a channel card.
        /// </summary>
        ILoConnection GetLoConnection(ChannelCardId key);

        /// <summary>
        /// Powers on the RRH path of a channel.
        /// </summary>
        void PowerOnRrh(CiuChannel ciuChannel);

        /// <summary>
        /// Powers on the RRH paths.
        /// </summary>
        void PowerOn();

        /// <summary>
        /// Powers off the RRH and DUT IF paths.
        /// </summary>
        void PowerOff();

        /// <summary>
        /// Gets the gain in dB of a channel's up-converter path.
        /// </summary>
        double GetTxGains(CiuChannel channel, double frequency, double power);

        /// <summary>
        /// Gets the gain in dB of a channel's down-converter path.
        /// </summary>
        double GetRxGains(CiuChannel channel, double frequency, double power);

        /// <summary>
        /// Gets the power detector target measurement from calibration.
        /// </summary>
        double GetTargetPowerDetectorCal(Connector connector, Direction direction, double frequency);

        /// <summary>
        /// Gets the detector target level from calibration.
        /// </summary>
        double GetDetectorTargetLevel(Connector connector, Direction direction, double frequency);

        /// <summary>
        /// Gets the internal loopback path gain.
        /// </summary>
        double GetInternalLoopbackPathGain(Connector connector, double frequency);

        /// <summary>
        /// Sets or clears the internal loopback path.
        /// </summary>
        void SetLoopbackInternalPath(Connector connector, bool status);

        /// <summary>
        /// Measures the input signal at the receiver chain.
        /// </summary>
        double MeasureInputLevel(Connector connector, double frequency);

        /// <summary>
        /// Sets whether the connector's channel card uses manual calibration data.
        /// </summary>
        void SetManualCalibrationUsage(Connector connector, bool manualCal);

        /// <summary>
        /// Gets whether the connector's channel card uses manual calibration data.
        /// </summary>
        bool GetManualCalibrationUsage(Connector connector);
    }
}
