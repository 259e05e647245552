/*
 * Traces a scope: logs (log4net "Trace", Debug) when it is entered and how long it took when it
 * is disposed.
 */
using System;
using System.Diagnostics;
using log4net;

namespace BelsaTra.BaseServices.DebugUtils
{
    public class ScopedTraceNET : IDisposable
    {
        private static ILog logger = LogManager.GetLogger("Trace");
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public ScopedTraceNET(string name)
        {
            this.name = name;
            logger.Debug("> " + name);
        }

        public void Dispose()
        {
            logger.DebugFormat("< {0} ({1} ms)", name, stopwatch.ElapsedMilliseconds);
        }
    }
}
