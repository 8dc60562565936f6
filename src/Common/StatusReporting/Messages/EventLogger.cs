namespace Keysight.InstrumentServices.Common.StatusReporting.Messages
{
    using System.Diagnostics;
    using Keysight.Uxm.Platform.Logging;
    using Keysight.Uxm.Platform.Messages.Messages;

    /// <summary>
    /// Reports status events: an assert when a condition begins, a deassert when it ends.
    /// </summary>
    public static class EventLogger
    {
        private static readonly TraceSource Logger = TraceManager.Create("EventLogger");

        /// <summary>
        /// Asserts a status event.
        /// </summary>
        /// <param name="code">The event code.</param>
        /// <param name="source">The component that reports it.</param>
        /// <param name="text">The event text.</param>
        public static void SendAssertEventMsg(AssertionEventCode code, object source, string text) => Send("Assert", code, source, null, text);

        /// <summary>
        /// Asserts a status event of one part of the component.
        /// </summary>
        /// <param name="code">The event code.</param>
        /// <param name="source">The component that reports it.</param>
        /// <param name="id">The part, e.g. a card id.</param>
        /// <param name="text">The event text.</param>
        public static void SendAssertEventMsg(AssertionEventCode code, object source, object id, string text) => Send("Assert", code, source, id, text);

        /// <summary>
        /// Deasserts a status event.
        /// </summary>
        /// <param name="code">The event code.</param>
        /// <param name="source">The component that reports it.</param>
        /// <param name="text">The event text.</param>
        public static void SendDeassertEventMsg(AssertionEventCode code, object source, string text) => Send("Deassert", code, source, null, text);

        /// <summary>
        /// Deasserts a status event of one part of the component.
        /// </summary>
        /// <param name="code">The event code.</param>
        /// <param name="source">The component that reports it.</param>
        /// <param name="id">The part, e.g. a card id.</param>
        /// <param name="text">The event text.</param>
        public static void SendDeassertEventMsg(AssertionEventCode code, object source, object id, string text) => Send("Deassert", code, source, id, text);

        private static void Send(string kind, AssertionEventCode code, object source, object id, string text)
        {
            Logger.Info($"{kind} {code} from {source} [{id}]: {text}");
        }
    }
}
