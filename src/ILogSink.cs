/*
 * Internal logging sink whose methods each take a message or exception together with the
 * LogSourceModule that produced it.
 */
namespace Obrotro.MSILogAnalyzer
{
    using System;

    internal interface ILogSink
    {
        void DebugMsg(string message, LogSourceModule source);

        void TraceEntryExit(string message, LogSourceModule source);

        void TraceMsg(string message, LogSourceModule source);

        void TraceErr(string message, LogSourceModule source);

        void TraceException(Exception ex, LogSourceModule source);
    }
}
