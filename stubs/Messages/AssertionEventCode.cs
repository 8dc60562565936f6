// Stand-in for the platform message library: the status event codes the component reports.
namespace Keysight.Uxm.Platform.Messages.Messages
{
    /// <summary>
    /// Codes of status events.
    /// </summary>
    public enum AssertionEventCode
    {
        HardwareInitialized,
        OperationIncomplete,
        Connected,
        DevNotFound,
        ImplicitSubsystemFailure
    }
}
