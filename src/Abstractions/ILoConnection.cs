namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// Connection to the local oscillator of a channel card.
    /// </summary>
    public interface ILoConnection
    {
        /// <summary>
        /// Tunes the local oscillator.
        /// </summary>
        /// <param name="frequency">The LO frequency in Hz.</param>
        void Configure(double frequency);
    }
}
