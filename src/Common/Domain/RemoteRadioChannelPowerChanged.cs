namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// Information of a remote radio head channel switched on or off.
    /// </summary>
    public class RemoteRadioChannelPowerChanged : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteRadioChannelPowerChanged"/> class.
        /// </summary>
        /// <param name="headName">The head name, "(ALL)" for every head.</param>
        /// <param name="on">Whether the head is powered.</param>
        public RemoteRadioChannelPowerChanged(string headName, bool on)
        {
            this.HeadName = headName;
            this.On = on;
        }

        /// <summary>
        /// Gets the head name.
        /// </summary>
        public string HeadName { get; }

        /// <summary>
        /// Gets a value indicating whether the head is powered.
        /// </summary>
        public bool On { get; }
    }
}
