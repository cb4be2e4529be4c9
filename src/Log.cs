/*
 * A static tracing facility that formats messages and hands them to a list of sinks. Each public
 * trace overload reaches Trace, which takes one shared lock, builds the text and calls a per-level
 * dispatcher that loops over every sink. Until Init runs, formatted messages and exceptions are
 * queued and are replayed in order once Init has set up the sinks. Application settings decide
 * whether console and debug sinks are added, while a file sink is always added. The default log
 * folder is created lazily the first time a path property is read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Names the component a message came from. LogSink writes that name in front of each message,
    /// as in "Setup:started".
    /// </summary>
    public class LogSourceModule
    {
        /// <summary>
        /// Set once in the constructor and read-only to other classes.
        /// </summary>
        public string ModuleName
        {
            get;
            private set;
        }

        public LogSourceModule(string name)
        {
            ModuleName = name;
        }
    }

    internal static class Log
    {
        /// <summary>
        /// A queued trace made before Init. Exception entries fill only Exception. Other entries
        /// hold text that is already formatted and the dispatcher to replay it through, but not the
        /// original source module.
        /// </summary>
        private sealed class LogMessage
        {
            internal bool IsException { get; set; }
            internal TraceFunction TracingMethod { get; set; }
            internal string OutputMessage { get; set; }
            internal Exception Exception { get; set; }
        }

        /// <summary>
        /// Readonly and set to null at declaration, so the only value DefaultLogPath can read from
        /// it is null.
        /// </summary>
        private static readonly string UserLogPath = null;
        private static string _path = string.Empty;
        private static readonly List<LogMessage> _pendingLogMessages = new List<LogMessage>();
        /// <summary>
        /// Set to true only after a folder has been created. Until then, each read of
        /// DefaultLogPath tries the creation again.
        /// </summary>
        private static bool _logPathCreated;

        /// <summary>
        /// Matches the private dispatchers TraceErr, TraceEntryExit, TraceMsg and TraceDebugMsg,
        /// which take the finished text first and the source second.
        /// </summary>
        internal delegate void TraceFunction(string message, LogSourceModule source);

        public static string DefaultLogFile
        {
            get
            {
                return "AnalyzerLib.log";
            }
        }

        /// <summary>
        /// Each read while _logPathCreated is false tries the user path first and the system temp
        /// folder second, and failures are only reported to the console. If CreateDirectory throws,
        /// _path still holds the combined path assigned just before it, so the returned folder may
        /// not exist. If Path.Combine itself throws, _path keeps its earlier value, which starts as
        /// an empty string.
        /// </summary>
        public static string DefaultLogPath
        {
            get
            {
                if (!_logPathCreated)
                {
                    string logPath = @"Obrotro\XenDesktop Installer\";

                    if (!string.IsNullOrEmpty(UserLogPath))
                    {
                        try
                        {
                            _path = Path.Combine(UserLogPath, logPath);
                            // CreateDirectory does nothing when the folder already exists, so
                            // repeated attempts do no harm.
                            Directory.CreateDirectory(_path);
                            _logPathCreated = true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("DefaultLogPath: User specified log path couldn't be used/created. Exception:{0}", e.ToString());
                            Console.WriteLine("DefaultLogPath: Defaulting to system temp directory");
                        }
                    }

                    if (!_logPathCreated)
                    {
                        try
                        {
                            // For example a temp path of "C:\Temp\" yields
                            // "C:\Temp\Obrotro\XenDesktop Installer\".
                            _path = Path.Combine(Path.GetTempPath(), logPath);
                            Directory.CreateDirectory(_path);
                            _logPathCreated = true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("DefaultLogPath: Default system Temp directory could not be used. Exception:{0}", e.ToString());
                            Console.WriteLine("DefaultLogPath: Logging abandonned");
                        }
                    }
                }

                return _path;
            }
        }

        /// <summary>
        /// Appends an "MSI Log Files" subfolder to DefaultLogPath. Reading it may create the base
        /// folder, but it never creates this subfolder.
        /// </summary>
        public static string DefaultMsiLogPath
        {
            get
            {
                return Path.Combine(DefaultLogPath, @"MSI Log Files\");
            }
        }

        /// <summary>
        /// Used by the FileLogSink constructor that takes no name, so building the default file
        /// sink is what first triggers creation of the log folder.
        /// </summary>
        public static string DefaultLogFilePath
        {
            get
            {
                return Path.Combine(Log.DefaultLogPath, Log.DefaultLogFile);
            }
        }

        private static ILogSink fixedLogSink;
        /// <summary>
        /// Lets a caller add one extra sink that can be swapped later without touching the sinks
        /// added by Init.
        /// </summary>
        public static ILogSink FixedLogSink
        {
            get
            {
                return fixedLogSink;
            }
            // The previous fixed sink is removed before the new one is added, so at most one fixed
            // sink is in the list. Assigning null puts a null entry in sinks. The dispatch loops
            // then throw NullReferenceException for that entry, and their per-sink catch swallows
            // it.
            set
            {
                // The sinks list is changed under lockObject, as the trace functions read it there.
                lock (lockObject)
                {
                    if (fixedLogSink != null)
                    {
                        sinks.Remove(fixedLogSink);
                    }
                    fixedLogSink = value;
                    sinks.Add(fixedLogSink);
                }
            }
        }

        /// <summary>
        /// Sinks receive each message in the order they were added. The list is read only while
        /// lockObject is held.
        /// </summary>
        private static readonly List<ILogSink> sinks = new List<ILogSink>();
        /// <summary>
        /// Shared by Trace, TraceException, Init and the FixedLogSink setter. Monitor locks are
        /// re-entrant, so Init can replay queued exceptions through TraceException while it already
        /// holds this lock.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Null until Init runs, and its null check is what makes Init run only once. It is the
        /// source used by the overloads that take no module and by every replayed queued message.
        /// </summary>
        private static LogSourceModule baseSourceModule;
        /// <summary>
        /// Read only in Trace. When true, each message is prefixed with the calling file name and
        /// line.
        /// </summary>
        private static bool includeLocationInfo;

        // trace methods that are handed to Trace by default
        private static readonly TraceFunction TraceErrProc = new TraceFunction(TraceErr);
        /// <summary>
        /// Created once, so each trace call passes an existing delegate to Trace instead of
        /// allocating one.
        /// </summary>
        private static readonly TraceFunction TraceEntryExitProc = new TraceFunction(TraceEntryExit);
        private static readonly TraceFunction TraceMsgProc = new TraceFunction(TraceMsg);
        private static readonly TraceFunction TraceDebugMsgProc = new TraceFunction(TraceDebugMsg);

        //Initialise basic sinks and check for AppSettings which provide overrides
        public static void Init(string baseModuleName)
        {
            // The first call wins. Later calls are ignored, even with a different module name, and
            // sinks are never added twice.
            lock (lockObject)
            {
                if (baseSourceModule == null)
                {
                    bool overwriteLogFile = false;

                    // A setting enables a feature only when its value is exactly "1". A missing
                    // key yields null, and values such as "true" or " 1" leave the sink off.
                    if ("1" == ConfigurationManager.AppSettings["LogToConsole"])
                    {
                        sinks.Add(new ConsoleLogSink());
                    }
                    if ("1" == ConfigurationManager.AppSettings["LogToDebug"])
                    {
                        sinks.Add(new DebugLogSink());
                    }
                    if ("1" == ConfigurationManager.AppSettings["OverwriteLogFile"])
                    {
                        overwriteLogFile = true;
                    }

                    string sLogFileName = ConfigurationManager.AppSettings["LogFileName"];

                    // Whichever settings are present, a file sink is always added: at LogFileName
                    // if that setting is non-empty, otherwise at DefaultLogFilePath.
                    sinks.Add(!string.IsNullOrEmpty(sLogFileName) ? new FileLogSink(sLogFileName, overwriteLogFile) : new FileLogSink(overwriteLogFile));

                    // Read to see if we have an extra log for location information or not
                    includeLocationInfo = (ConfigurationManager.AppSettings["LogLocation"] == "1");

                    baseSourceModule = new LogSourceModule(baseModuleName);
                    // Initialised must become true before the queue is flushed. Otherwise
                    // TraceException, called during the flush, would add to _pendingLogMessages
                    // while it is being enumerated, and the foreach would throw
                    // InvalidOperationException.
                    Initialised = true;
                    FlushPendingLogMessages();
                }
            }
        }

        /// <summary>
        /// Becomes true only inside Init, and nothing resets it.
        /// </summary>
        public static bool Initialised
        {
            get;
            private set;
        }

        //
        // Trace methods
        //
        // Debug messages. Is converted to a no-op if DEBUG is not defined.
        //

        [Conditional("DEBUG")]
        public static void DebugMsg(object theValue)
        {
        }

        /// <summary>
        /// Because of the Conditional attribute, calls are removed from callers compiled without
        /// DEBUG. The value's text is used as a format string with no arguments, so a value whose
        /// text contains braces, such as "{x}", fails formatting and is logged as a format failure.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugMsg(LogSourceModule source, object theValue)
        {
            Trace(source, TraceDebugMsgProc, theValue == null ? "null" : theValue.ToString());
        }

        [Conditional("DEBUG")]
        public static void DebugMsg(string traceMessage, params object[] args)
        {
        }

        /// <summary>
        /// Like the other DEBUG-only overload, calls to this one vanish from callers built without
        /// DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugMsg(LogSourceModule source, string traceMessage, params object[] args)
        {
            Trace(source, TraceDebugMsgProc, traceMessage, args);
        }

        /// <summary>
        /// Trace a function boundary
        /// </summary>
        public static void TraceEntryExit(string traceMessage, params object[] args)
        {
            // Before Init, baseSourceModule is null, but the message is only queued, and replay
            // then uses baseSourceModule, which Init has set by that time.
            TraceEntryExit(baseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Trace a function boundary
        /// </summary>
        public static void TraceEntryExit(LogSourceModule source, string traceMessage, params object[] args)
        {
            // The message and args are formatted only later, inside Trace, under the shared lock.
            Trace(source, TraceEntryExitProc, traceMessage, args);
        }

        /// <summary>
        /// Trace an informational message
        /// </summary>
        public static void TraceMsg(string traceMessage, params object[] args)
        {
            TraceMsg(baseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Trace an informational message
        /// </summary>
        public static void TraceMsg(LogSourceModule source, string traceMessage, params object[] args)
        {
            Trace(source, TraceMsgProc, traceMessage, args);
        }


        public static void TraceErr(string traceMessage, params object[] args)
        {
            TraceErr(baseSourceModule, traceMessage, args);
        }

        /// <summary>
        /// Exceptions do not go through Trace, so they get no formatting and no location prefix,
        /// but they are written under the same lock as other messages.
        /// </summary>
        public static void TraceException(Exception e)
        {
            // Exceptions skip Trace, so they are not formatted, but they are serialized by lockObject.
            lock (lockObject)
            {
                if (Initialised)
                {
                    foreach (ILogSink sink in sinks)
                    {
                        try
                        {
                            // A sink that throws is skipped, so the remaining sinks still get the
                            // exception.
                            sink.TraceException(e, baseSourceModule);
                        }
                        catch (Exception)
                        { }
                    }
                }
                else
                {
                    // The exception is queued as is and is written out by FlushPendingLogMessages
                    // once Init has run.
                    _pendingLogMessages.Add(new LogMessage() { IsException = true, Exception = e });
                }
            }
        }

        public static void TraceErr(LogSourceModule source, string traceMessage, params object[] args)
        {
            Trace(source, TraceErrProc, traceMessage, args);
        }

        /// <summary>
        /// Turns each trace level into a LogEntryType and a "module:message" line, leaving concrete
        /// sinks only to implement WriteLine.
        /// </summary>
        private abstract class LogSink : ILogSink
        {
            protected LogSink()
            {
            }

            public void DebugMsg(string message, LogSourceModule source)
            {
                WriteLine(LogEntryType.Debug, PrependModule(message, source));
            }

            public void TraceEntryExit(string message, LogSourceModule source)
            {
                WriteLine(LogEntryType.EntryExit, PrependModule(message, source));
            }

            public void TraceMsg(string message, LogSourceModule source)
            {
                WriteLine(LogEntryType.Informational, PrependModule(message, source));
            }

            public void TraceErr(string message, LogSourceModule source)
            {
                WriteLine(LogEntryType.Error, PrependModule(message, source));
            }

            public void TraceException(Exception ex, LogSourceModule source)
            {
                // An exception becomes three lines: type name, message and stack trace, with no
                // module prefix, since source is not used here. An exception that was never thrown
                // has a null stack trace.
                WriteLine(LogEntryType.Exception, ex.GetType().ToString());
                WriteLine(LogEntryType.Exception, ex.Message);
                WriteLine(LogEntryType.Exception, ex.StackTrace);
            }

            public abstract void WriteLine(LogEntryType msgType, string message);

            /// <summary>
            /// A null source throws NullReferenceException here, which the caller's per-sink catch
            /// swallows, so that sink writes nothing for the message.
            /// </summary>
            private static string PrependModule(string message, LogSourceModule source)
            {
                // For example, module "Setup" and message "done" give "Setup:done".
                return new StringBuilder().Append(source.ModuleName).Append(':').Append(message).ToString();
            }
        }

        /// <summary>
        /// Writes only the text. The entry type is ignored, so errors and information look the same
        /// on the console.
        /// </summary>
        private class ConsoleLogSink : LogSink
        {
            private readonly object _lock = new object();

            public override void WriteLine(LogEntryType msgType, string message)
            {
                lock (_lock)
                {
                    Console.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Its WriteLine is empty, so this sink, added when LogToDebug is "1", produces no output.
        /// </summary>
        private class DebugLogSink : LogSink
        {
            public override void WriteLine(LogEntryType msgType, string message)
            {
            }
        }

        private class FileLogSink : LogSink
        {
            private readonly object _lock = new object();
            /// <summary>
            /// Stays null if the constructor failed before opening the file. WriteLine then
            /// discards every message.
            /// </summary>
            private readonly StreamWriter theFile;

            public FileLogSink(bool overwriteLogFile) : this(Log.DefaultLogFilePath, overwriteLogFile)
            { }

            /// <summary>
            /// Appends to an existing file unless overwriting was requested; otherwise it creates
            /// the folder if needed and starts a new file. Any failure is swallowed. If the failure
            /// comes after theFile was opened, the header is cut short but later messages are still
            /// written.
            /// </summary>
            public FileLogSink(string fileName, bool overwriteLogFile)
            {
                try
                {
                    // Establish if the log file should be appended to or if the contents should be overwritten.
                    if (!overwriteLogFile && File.Exists(fileName))
                    {
                        theFile = File.AppendText(fileName);
                        theFile.WriteLine("************************************* Start of new log ***********************************");
                    }
                    else
                    {
                        // For a bare name such as "analyzer.log", GetDirectoryName returns an
                        // empty string, so no folder is created and the file lands in the current
                        // working directory.
                        string directory = Path.GetDirectoryName(fileName);
                        if (!string.IsNullOrEmpty(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                        theFile = File.CreateText(fileName);
                    }

                    theFile.WriteLine("Date: " + DateTime.Now.ToLongDateString());

                    // Writes the assembly's file version, its location and its assembly version as
                    // header lines after the date.
                    FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    theFile.WriteLine("Application version {0}", fileInfo.FileVersion);
                    theFile.WriteLine("Running from {0}", System.Reflection.Assembly.GetExecutingAssembly().Location);

                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    theFile.WriteLine("Product Version {0}", version.ToString());
                }
                catch (Exception)
                {
                }
            }


            public override void WriteLine(LogEntryType messageType, string message)
            {
                lock (_lock)
                {
                    if (theFile != null)
                    {
                        string sType;
                        // Every tag is five characters wide, and Informational is five spaces, so
                        // message text starts at the same column on every line.
                        switch (messageType)
                        {
                            case LogEntryType.Error:
                                sType = "$ERR$";
                                break;
                            case LogEntryType.Informational:
                                sType = "     ";
                                break;
                            case LogEntryType.Exception:
                                sType = "$EXC$";
                                break;
                            case LogEntryType.Debug:
                                sType = "$DBG$";
                                break;
                            case LogEntryType.EntryExit:
                                sType = "PROC ";
                                break;
                            default:
                                sType = "?????";
                                break;
                        }
                        // The placeholders are ordered so the line reads time, tag, then message.
                        // For example: "14:03:07.1234 $ERR$ : Setup:failed".
                        theFile.WriteLine("{0} {2} : {1}", DateTime.Now.ToString("HH:mm:ss.ffff", CultureInfo.InvariantCulture), message, sType);

                        // ensure the message is written to the file in the event of a crash.
                        theFile.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Called only from Init, while lockObject is held. Entries are replayed in the order they
        /// were queued, all with baseSourceModule, so a module passed to an early trace call is
        /// lost. Exception entries go back through TraceException, which now sees Initialised as
        /// true and writes them.
        /// </summary>
        private static void FlushPendingLogMessages()
        {
            foreach (LogMessage message in _pendingLogMessages)
            {
                if (message.IsException)
                {
                    TraceException(message.Exception);
                }
                else
                {
                    message.TracingMethod(message.OutputMessage, baseSourceModule);
                }
            }
            // Cleared only after the loop, since removing entries during the foreach would throw.
            _pendingLogMessages.Clear();
        }

        /// <summary>
        /// Core tracing function.  Will format the message and then pass the string to the trace function
        /// supplied.
        /// </summary>
        private static void Trace(LogSourceModule source, TraceFunction traceFunction, string message, params object[] args)
        {
            // Present only one thread writing to logs at a time over all logging sources, or we'd have garbled log files
            lock (lockObject)
            {
                // format the defined string
                string processedMessage;

                try
                {
                    StringBuilder sb = new StringBuilder();
                    // The location text, when enabled, goes before the formatted message in the
                    // same string.
                    if (includeLocationInfo)
                    {
                        FormatLocationInfo(sb);
                    }

                    // Braces are parsed even when args is empty. A message such as "{0}" with no
                    // arguments throws FormatException, which the catch below turns into text.
                    sb.AppendFormat(CultureInfo.InvariantCulture, message, args);
                    processedMessage = sb.ToString();
                }
                catch (Exception ex)
                {
                    // For example, "{0}" with no args becomes: message format "{0}" failed,
                    // followed by a newline and the exception's text, so the problem still reaches
                    // the log.
                    processedMessage = "message format \"" + message + "\" failed:\n" + ex;
                }

                try
                {
                    // Before Init, the text is queued with its dispatcher and written by
                    // FlushPendingLogMessages once Init runs.
                    if (Initialised)
                    {
                        // The dispatchers already catch per sink. The outer catch only guards
                        // against the delegate call itself failing, so logging never throws to the
                        // caller.
                        traceFunction(processedMessage, source);
                    }
                    else
                    {
                        // The pending list is touched only under lockObject.
                        _pendingLogMessages.Add(new LogMessage() { IsException = false, TracingMethod = traceFunction, OutputMessage = processedMessage });
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs while lockObject is held, taken by Trace or by Init during a replay. Each sink is
        /// tried separately so that one failing sink does not stop the others.
        /// </summary>
        private static void TraceErr(string message, LogSourceModule source)
        {
            foreach (ILogSink sink in sinks)
            {
                try
                {
                    sink.TraceErr(message, source);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Same per-sink pattern as TraceErr, for entry and exit messages.
        /// </summary>
        private static void TraceEntryExit(string message, LogSourceModule source)
        {
            foreach (ILogSink sink in sinks)
            {
                try
                {
                    sink.TraceEntryExit(message, source);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Same per-sink pattern as TraceErr, for informational messages.
        /// </summary>
        private static void TraceMsg(string message, LogSourceModule source)
        {
            foreach (ILogSink sink in sinks)
            {
                try
                {
                    sink.TraceMsg(message, source);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Same per-sink pattern as TraceErr, for debug messages.
        /// </summary>
        private static void TraceDebugMsg(string message, LogSourceModule source)
        {
            foreach (ILogSink sink in sinks)
            {
                try
                {
                    sink.DebugMsg(message, source);
                }
                catch
                { }
            }
        }

        private static void FormatLocationInfo(StringBuilder sb)
        {
            try
            {
                // Skipping three frames drops this method, Trace and the overload that called
                // Trace. Frame 0 is then the code that called that overload: the user's code for
                // overloads that take a source, but the forwarding overload in this class for
                // those without one. File names need debug symbols, so without them nothing is
                // added.
                StackFrame frame = new StackTrace(3, true).GetFrame(0);

                if (!string.IsNullOrEmpty(frame.GetFileName()))
                {
                    // The file name is left-aligned and padded to 30 characters, and a line number
                    // such as 42 becomes "L42" padded to six characters, so messages start at a
                    // steady column.
                    sb.AppendFormat(CultureInfo.InvariantCulture, @"{0, -30} ", Path.GetFileName(frame.GetFileName()));

                    if (frame.GetFileLineNumber() > 0)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, @"L{0, -5} ", frame.GetFileLineNumber());
                    }
                }
            }
            catch (Exception)
            {
                // If for any reason we can't get information about where the log file was called from,
                // just swallow the exception and move on.
            }
        }

        /// <summary>
        /// Selects the tag in FileLogSink. The console and debug sinks ignore it.
        /// </summary>
        private enum LogEntryType
        {
            Informational, //0
            Error,
            Exception,
            Debug,
            EntryExit
        }
    }
}
