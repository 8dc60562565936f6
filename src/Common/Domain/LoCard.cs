namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// Configuration of one LO card channel of the unit; two instances are the same card when id and channel match.
    /// </summary>
    public class LoCard : IEquatable<LoCard>
    {
        /// <summary>
        /// Gets or sets the LO card id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the LO card output channel.
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Gets or sets the frequency in MHz the LO is tuned to when the unit opens.
        /// </summary>
        public double NominalFrequencyMhz { get; set; }

        /// <summary>
        /// Gets or sets the serial number the card reports.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the firmware version the card reports.
        /// </summary>
        public string FWVersion { get; set; }

        /// <summary>
        /// Gets or sets the hardware version the card reports.
        /// </summary>
        public string HWVersion { get; set; }

        /// <summary>
        /// Gets or sets the board version the card reports.
        /// </summary>
        public string BoardVersion { get; set; }

        /// <inheritdoc/>
        public bool Equals(LoCard other) => other != null && this.Id == other.Id && this.Channel == other.Channel;

        /// <inheritdoc/>
        public override bool Equals(object obj) => this.Equals(obj as LoCard);

        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(this.Id, this.Channel);

        /// <inheritdoc/>
        public override string ToString() => $"LO card [{this.Id}] channel {this.Channel}";
    }
}
