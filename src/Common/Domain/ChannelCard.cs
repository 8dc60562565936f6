namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Configuration of one channel card of the unit.
    /// </summary>
    public class ChannelCard
    {
        /// <summary>
        /// Gets or sets the card id, the board id the unit reports.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the LO card that feeds this channel card.
        /// </summary>
        public LoCard LoSource { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the card drives the device under test through its rear DUT IF port.
        /// </summary>
        public bool DutIF { get; set; }

        /// <summary>
        /// Gets the channels of the card.
        /// </summary>
        public CiuChannelCollection Channels { get; } = new CiuChannelCollection();

        /// <summary>
        /// Gets or sets the serial number the card reports.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the hardware version the card reports.
        /// </summary>
        public string HWVersion { get; set; }

        /// <summary>
        /// Gets or sets the firmware version the card reports.
        /// </summary>
        public string FWVersion { get; set; }

        /// <inheritdoc/>
        public override string ToString() => $"channel card [{this.Id}]";
    }
}
