// Stand-in for the platform logging library: the level methods of its trace sources.
namespace Keysight.Uxm.Platform.Logging
{
    using System.Diagnostics;

    /// <summary>
    /// Writes messages of one level to a trace source.
    /// </summary>
    public static class TraceSourceExtensions
    {
        /// <summary>
        /// Writes a debug message as it is, without formatting.
        /// </summary>
        public static void Debug(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Verbose, 0, message);

        /// <summary>
        /// Writes a formatted debug message.
        /// </summary>
        public static void Debug(this TraceSource source, string format, params object[] args) => source.TraceEvent(TraceEventType.Verbose, 0, format, args);

        /// <summary>
        /// Writes an information message.
        /// </summary>
        public static void Info(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Information, 0, message);

        /// <summary>
        /// Writes a warning message.
        /// </summary>
        public static void Warning(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Warning, 0, message);

        /// <summary>
        /// Writes an error message.
        /// </summary>
        public static void Error(this TraceSource source, string message) => source.TraceEvent(TraceEventType.Error, 0, message);
    }
}
