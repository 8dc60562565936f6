namespace Keysight.InstrumentServices.Abstractions
{
    using Keysight.InstrumentServices.Common.Domain;

    /// <summary>
    /// Handles a change of an instrument's state.
    /// </summary>
    /// <param name="sender">The instrument component.</param>
    /// <param name="e">The new state.</param>
    public delegate void InstrumentStateChangedEventHandler(object sender, InstrumentStateChangedEventArgs e);
}
