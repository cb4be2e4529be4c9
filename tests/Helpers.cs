/*
 * Supports the tests in four parts. Paths finds the built program, stubs and data through assembly
 * metadata and makes fresh temp folders. Cli runs the program under Mono and returns its exit code
 * with the combined output. StandIn starts a Python server on a free port for the program to
 * reach, and ConsoleOutput captures console writes. Test parallelization is turned off for the
 * whole assembly, since the analyser's static members and the process-wide Console.Out are shared
 * by every test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// Paths of the built program, the stubs and the test logs, and a fresh folder per test.
    /// </summary>
    internal static class Paths
    {
        private static string Metadata(string key)
        {
            // First throws InvalidOperationException when no AssemblyMetadata attribute has the
            // key, so a missing build setting fails the test at once.
            return typeof(Paths).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
        }

        public static string ProgramDir => Path.GetFullPath(Metadata("ProgramDir"));
        public static string StubsDir => Path.GetFullPath(Metadata("StubsDir"));

        public static string Data(string name)
        {
            return Path.Combine(Path.GetFullPath(Metadata("DataDir")), name);
        }

        public static string NewFolder()
        {
            // Every call gives a new folder under the system temp path, named by a 32-hex-digit
            // GUID, so no test sees another's files; nothing here deletes them.
            string folder = Path.Combine(Path.GetTempPath(), "cyrenia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Copies a test log into a fresh folder, so that the json written beside it is the test's own.
        /// </summary>
        public static string CopyLog(string name, string folder = null)
        {
            // Without a folder the log gets a new one of its own. File.Copy throws if the target
            // already exists.
            string target = Path.Combine(folder ?? NewFolder(), name);
            File.Copy(Data(name), target);
            return target;
        }
    }

    internal sealed class RunResult
    {
        public int ExitCode;
        public string Output;
    }

    /// <summary>
    /// Runs the built CyreNia.exe under Mono, as the README's start command does.
    /// </summary>
    internal static class Cli
    {
        /// <summary>
        /// programDir defaults to the build output; a copy made by WithStandIn runs against that stand-in.
        /// </summary>
        public static RunResult Run(string[] args, string programDir = null, string tempDir = null, string input = "")
        {
            return Mono(Path.Combine(programDir ?? Paths.ProgramDir, "CyreNia.exe"), args, tempDir, input);
        }

        public static RunResult Mono(string exe, string[] args, string tempDir = null, string input = "")
        {
            // Each argument is wrapped in double quotes so that a path with spaces stays one
            // argument. The working directory is a new empty folder, so files the program writes
            // relative to it stay apart from other runs.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Paths.NewFolder(),
            };
            // TMPDIR sets the temp path the program sees under Mono, and a caller passes tempDir
            // to inspect what the run writes there.
            info.EnvironmentVariables["TMPDIR"] = tempDir ?? Paths.NewFolder();
            using (Process process = Process.Start(info))
            {
                // Standard input is written and then closed, so a program that reads input meets
                // end of file instead of waiting.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                // Stderr is read asynchronously while stdout is read to the end; reading both in
                // turn could block once the unread pipe fills.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // The run gets two minutes at most, and one still going fails the assertion. The
                // output is all of stdout followed by all of stderr, not interleaved.
                Assert.True(process.WaitForExit(120000), "CyreNia did not end");
                return new RunResult { ExitCode = process.ExitCode, Output = output + error.Result };
            }
        }

        /// <summary>
        /// A copy of the built program whose settings point at 127.0.0.1:port.
        /// </summary>
        public static string WithStandIn(int port)
        {
            string folder = Paths.NewFolder();
            foreach (string file in Directory.GetFiles(Paths.ProgramDir))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            string config = Path.Combine(folder, "CyreNia.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8471", "127.0.0.1:" + port));
            return folder;
        }
    }

    internal static class ConsoleOutput
    {
        /// <summary>
        /// What the action writes to the console.
        /// </summary>
        public static string Of(Action action)
        {
            var console = new StringWriter();
            TextWriter previous = Console.Out;
            // Console.Out is restored in finally, so an exception from the action does not leave
            // later writes captured.
            Console.SetOut(console);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return console.ToString();
        }
    }

    /// <summary>
    /// stubs/standin_server.py on a free port, with its own version document and upload folder.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly int Port;
        /// <summary>
        /// A new folder, handed to the server as the place it stores uploads.
        /// </summary>
        public readonly string Uploads = Paths.NewFolder();

        /// <summary>
        /// Builds a version document from the version and update URL and passes it to the other
        /// constructor with raw set to true.
        /// </summary>
        public StandIn(string version, string updateUrl = "https://downloads.example/msiloganalyzer")
            : this("<?xml version=\"1.0\"?><msiLogAnalyzer><version>" + version + "</version><updateUrl>" + updateUrl + "</updateUrl></msiLogAnalyzer>", true)
        {
        }

        public StandIn(string document, bool raw)
        {
            Port = FreePort();
            string doc = Path.Combine(Paths.NewFolder(), "version.xml");
            File.WriteAllText(doc, document);
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --doc \"{2}\" --uploads \"{3}\"", Path.Combine(Paths.StubsDir, "standin_server.py"), Port, doc, Uploads)) { UseShellExecute = false });
            // Tries a TCP connect up to 100 times, 100 ms apart, about 10 seconds in all. If the
            // server never listens, the constructor still returns and the program's later
            // connection fails.
            for (int i = 0; i < 100 && !Listening(Port); i++)
            {
                Thread.Sleep(100);
            }
        }

        public string UpdateUrl => "http://127.0.0.1:" + Port + "/supportabilitytools/msiloganalyzer/msiloganalyzerversion.xml";

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port, which is read back and then
            // released.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) { return true; }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Waiting for exit after Kill lets the server's port go before the next test starts
            // another.
            process.Kill();
            process.WaitForExit();
        }
    }
}
