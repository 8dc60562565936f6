namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// Identifies a channel card by its id.
    /// </summary>
    public readonly struct ChannelCardId : IEquatable<ChannelCardId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelCardId"/> struct.
        /// </summary>
        /// <param name="id">The channel card id.</param>
        public ChannelCardId(int id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Gets the channel card id.
        /// </summary>
        public int Id { get; }

        /// <inheritdoc/>
        public bool Equals(ChannelCardId other) => this.Id == other.Id;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is ChannelCardId other && this.Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => this.Id;

        /// <inheritdoc/>
        public override string ToString() => $"channel card [{this.Id}]";
    }
}
