namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Channel of a channel card; connector ids carry its letter.
    /// </summary>
    public enum Channel
    {
        A,
        B,

        /// <summary>
        /// The first channel, another name of <see cref="A"/>.
        /// </summary>
        C1 = A
    }
}
