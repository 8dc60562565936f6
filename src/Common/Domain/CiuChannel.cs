namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// One channel of a channel card.
    /// </summary>
    public class CiuChannel : IEquatable<CiuChannel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CiuChannel"/> class.
        /// </summary>
        /// <param name="card">The channel card id.</param>
        /// <param name="channel">The channel of the card.</param>
        public CiuChannel(int card, Channel channel)
        {
            this.Card = card;
            this.Channel = channel;
        }

        /// <summary>
        /// Gets the channel card id.
        /// </summary>
        public int Card { get; }

        /// <summary>
        /// Gets the channel of the card.
        /// </summary>
        public Channel Channel { get; }

        /// <inheritdoc/>
        public bool Equals(CiuChannel other) => other != null && this.Card == other.Card && this.Channel == other.Channel;

        /// <inheritdoc/>
        public override bool Equals(object obj) => this.Equals(obj as CiuChannel);

        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(this.Card, this.Channel);

        /// <inheritdoc/>
        public override string ToString() => $"channel card [{this.Card}] channel {this.Channel}";
    }
}
