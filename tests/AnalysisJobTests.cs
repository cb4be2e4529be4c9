/*
 * Runs the built program under Mono through Cli and checks three things: the printed report, the
 * exit code and the JSON record written beside the log. Each test copies its log into a fresh
 * folder, so the JSON read back comes only from that run. Two tests point the program at a StandIn
 * server process that serves a version document on a free local port.
 */
using System.IO;
using Xunit;

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// The built program run on logs.
    /// </summary>
    public class AnalysisJobTests
    {
        [Fact]
        public void FailedObrotroInstallIsAnalysedAndRecorded()
        {
            string log = Paths.CopyLog("vda_1920.log");
            string temp = Paths.NewFolder();
            RunResult run;
            // WithStandIn makes a copy of the program whose config names this server's port, and
            // the using block ends the server once the run is over.
            using (var standIn = new StandIn("1.0.0.0"))
            {
                // Passing temp as the run's TMPDIR lets the test count the mLog_*.txt files the
                // run leaves there.
                run = Cli.Run(new[] { "-msilogfile", log, "-upload", "no" }, Cli.WithStandIn(standIn.Port), temp);
            }

            Assert.Equal(0, run.ExitCode);
            foreach (string expected in new[] { "Product Name: Obrotro VDA Monitor Plugin", "Product MSI: VdaMonitorPlugin_x64.msi", "Product Version: 7.15.0.0", "Manufacturer Name: Obrotro Systems, Inc.", "Install Type:  Install", "MSI Return Code: 1603", "Issue Details:", "Failure Error Code: 1920", "Failing Action: StartServices", "Operation: ServiceControl", "ObjectCategory: Service", "ObjectInfo: Obrotro Monitor Plugin", "Recommended Resolution: Refer to https://support.vendor.example/article/CTX229052?CyreNia", "CTX KB Article: CTX209255" })
            {
                Assert.Contains(expected, run.Output);
            }
            // Path.ChangeExtension keeps the folder and file name and swaps .log for .json. For
            // example, vda_1920.log becomes vda_1920.json, which is where the record is read from.
            string json = File.ReadAllText(Path.ChangeExtension(log, ".json"));
            Assert.Contains("\"mnam\":\"VdaMonitorPlugin_x64.msi\"", json);
            Assert.Contains("\"mErr\":1920", json);
            Assert.Contains("\"mAct\":\"StartServices\"", json);
            Assert.Contains("\"rsol\":\"CTX209255\"", json);
            Assert.Single(Directory.GetFiles(temp, "mLog_*.txt"));
        }

        [Fact]
        public void BarePathKeepsItsCaseAndASuccessfulLogWritesNoJson()
        {
            string folder = Path.Combine(Paths.NewFolder(), "Logs");
            Directory.CreateDirectory(folder);
            string failed = Paths.CopyLog("vda_1920.log", folder);
            // A bare path given with no -msilogfile flag is analysed as well.
            Assert.Contains("Failure Error Code: 1920", Cli.Run(new[] { failed }).Output);

            string success = Paths.CopyLog("vda_success.log", folder);
            // The folder is named Logs, so the lower-cased path names no existing file on a
            // case-sensitive file system, and the program reports it missing rather than matching
            // another case.
            RunResult run = Cli.Run(new[] { "-msilogfile", success.ToLowerInvariant(), "-upload", "no" });
            Assert.Contains("The path " + success.ToLowerInvariant() + " doesnt exist", run.Output);
            run = Cli.Run(new[] { success });
            Assert.Contains("No Errors Detected", run.Output);
            Assert.DoesNotContain("Failure Error Code", run.Output);
            // A log with no failure leaves no .json file beside it.
            Assert.False(File.Exists(Path.ChangeExtension(success, ".json")));
        }

        [Fact]
        public void HelpIsPrinted()
        {
            RunResult run = Cli.Run(new[] { "-help" });
            Assert.Contains("\"CyreNia.exe\" -msilogfile <msi log file path>", run.Output);
            Assert.Contains("-upload [yes | no]", run.Output);
        }

        [Fact]
        public void SessionRunSkipsTheUpdateCheckAndTakesTheModeAndSessionId()
        {
            using (var standIn = new StandIn("99.0.0.0"))
            {
                string program = Cli.WithStandIn(standIn.Port);
                string log = Paths.CopyLog("vda_1920.log");
                RunResult run = Cli.Run(new[] { "-sessionid", "6f1c2d3e-0000-4000-8000-00000000abcd", "-mode", "1", "-upload", "no", "-msilogfile", log }, program);

                Assert.DoesNotContain("Update found", run.Output);
                // With -mode 1 the printed install type becomes Upgrade and the record's mtyp
                // becomes 1.
                Assert.Contains("Install Type:  Upgrade", run.Output);
                string json = File.ReadAllText(Path.ChangeExtension(log, ".json"));
                Assert.Contains("\"sid\":\"6f1c2d3e-0000-4000-8000-00000000abcd\"", json);
                Assert.Contains("\"mtyp\":1", json);

            }
        }

        [Fact]
        public void MissingLogPathIsReportedAndNothingIsAnalysed()
        {
            string missing = Path.Combine(Paths.NewFolder(), "none.log");
            RunResult run = Cli.Run(new[] { "-msilogfile", missing, "-upload", "no" });
            Assert.Contains("The path " + missing + " doesnt exist . Please provide a valid path.", run.Output);
            Assert.DoesNotContain("Product Name", run.Output);
            Assert.Equal((int)AnalysisResult.FailedInvalidCommandLine, run.ExitCode);
        }
    }
}
