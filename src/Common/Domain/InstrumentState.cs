namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// State of an instrument as reported to the host.
    /// </summary>
    public enum InstrumentState
    {
        Initializing,
        Running,
        Faulty,
        ImplicitSubsystemFailure
    }
}
