// Stand-in for the platform logging library: trace sources that write to the process's Trace.Listeners.
namespace Keysight.Uxm.Platform.Logging
{
    using System.Diagnostics;

    /// <summary>
    /// Creates the named trace sources of the components.
    /// </summary>
    public static class TraceManager
    {
        private static readonly TraceListener Forwarder = new TraceForwarder();

        /// <summary>
        /// Creates a trace source of all levels that writes to the listeners in <see cref="Trace.Listeners"/>.
        /// </summary>
        /// <param name="name">The source name.</param>
        /// <returns>The trace source.</returns>
        public static TraceSource Create(string name)
        {
            var source = new TraceSource(name, SourceLevels.All);
            source.Listeners.Clear();
            source.Listeners.Add(Forwarder);
            return source;
        }

        /// <summary>
        /// Hands each line on to <see cref="Trace.Listeners"/> as they stand when it is written.
        /// </summary>
        private sealed class TraceForwarder : TraceListener
        {
            public override void Write(string message) => Trace.Write(message);

            public override void WriteLine(string message) => Trace.WriteLine(message);
        }
    }
}
