namespace Keysight.InstrumentServices.Common.Domain
{
    using System.Collections.Generic;

    /// <summary>
    /// Configuration of one channel interface unit: its address and the cards and connectors it holds.
    /// </summary>
    public class Ciu
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Ciu"/> class.
        /// </summary>
        /// <param name="address">The address the unit is reached at.</param>
        public Ciu(string address)
        {
            this.Address = address;
        }

        /// <summary>
        /// Gets the address the unit is reached at.
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// Gets or sets the serial number the unit reports.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets the configured channel cards.
        /// </summary>
        public List<ChannelCard> ChannelCards { get; } = new List<ChannelCard>();

        /// <summary>
        /// Gets the configured LO cards.
        /// </summary>
        public List<LoCard> LoCards { get; } = new List<LoCard>();

        /// <summary>
        /// Gets the connectors of the unit.
        /// </summary>
        public List<Connector> Connectors { get; } = new List<Connector>();
    }
}
