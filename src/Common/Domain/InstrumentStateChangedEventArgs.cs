namespace Keysight.InstrumentServices.Common.Domain
{
    using System;

    /// <summary>
    /// Information of an instrument state change.
    /// </summary>
    public class InstrumentStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="state">The new state.</param>
        /// <param name="message">What led to the state, if anything is known.</param>
        public InstrumentStateChangedEventArgs(InstrumentState state, string message = null)
        {
            this.State = state;
            this.Message = message;
        }

        /// <summary>
        /// Gets the new state.
        /// </summary>
        public InstrumentState State { get; }

        /// <summary>
        /// Gets what led to the state, or null.
        /// </summary>
        public string Message { get; }
    }
}
