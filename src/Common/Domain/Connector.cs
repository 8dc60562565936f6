namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// A connector of an instrument, with its frequency and power limits.
    /// </summary>
    public class Connector
    {
        /// <summary>
        /// Gets or sets the connector id, e.g. CIU_1A_IF.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the kind of instrument the connector belongs to.
        /// </summary>
        public ConnectorType Type { get; set; }

        /// <summary>
        /// Gets or sets the frequency range in Hz.
        /// </summary>
        public Range<double> FrequencyRange { get; set; }

        /// <summary>
        /// Gets or sets the transmit power range in dBm.
        /// </summary>
        public Range<double> TxPowerRange { get; set; }

        /// <summary>
        /// Gets or sets the receive power range in dBm.
        /// </summary>
        public Range<double> RxPowerRange { get; set; }

        /// <inheritdoc/>
        public override string ToString() => this.Id;
    }
}
