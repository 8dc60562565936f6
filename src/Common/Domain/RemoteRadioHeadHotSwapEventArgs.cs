namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// Information of a remote radio head plugged into or pulled from a channel.
    /// </summary>
    public class RemoteRadioHeadHotSwapEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteRadioHeadHotSwapEventArgs"/> class.
        /// </summary>
        /// <param name="board">The channel card id.</param>
        /// <param name="channel">The channel of the card.</param>
        /// <param name="swapped">Whether the head was swapped.</param>
        public RemoteRadioHeadHotSwapEventArgs(int board, Channel channel, bool swapped)
        {
            this.Board = board;
            this.Channel = channel;
            this.Swapped = swapped;
        }

        /// <summary>
        /// Gets the channel card id.
        /// </summary>
        public int Board { get; }

        /// <summary>
        /// Gets the channel of the card.
        /// </summary>
        public Channel Channel { get; }

        /// <summary>
        /// Gets a value indicating whether the head was swapped.
        /// </summary>
        public bool Swapped { get; }
    }
}
