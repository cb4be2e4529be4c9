/*
 * Exercises the path from a metainstaller log to the MSI log it names. MetainstallerFolder lays
 * out a copied metainstaller log plus the named MSI log in a chosen subfolder. The tests then
 * either run the command-line tool through Cli.Run or call Util.ProcessXDMILog directly.
 * End-to-end tests check the reported failing binary and error code, and that a JSON record is
 * written next to the MSI log. Direct tests check which MSI log path comes back: the empty string
 * when no MSI log is named, and the bare file name when the named file is missing.
 */
using System;
using System.IO;
using Xunit;

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// The metainstaller log names the failing MSI and its log, which is then analysed.
    /// </summary>
    public class MetainstallerTests
    {
        /// <summary>
        /// The metainstaller fixture names this MSI log, so the copy must carry exactly this name
        /// to be found.
        /// </summary>
        private const string MsiLogName = "VdaMonitorPlugin_x64.txt";

        /// <summary>
        /// A folder with the failing metainstaller log and, in msiLogFolder under it, the MSI log.
        /// </summary>
        private static string MetainstallerFolder(string folder, string msiLogFolder = "MSI Log Files")
        {
            Directory.CreateDirectory(folder);
            File.Copy(Paths.Data("xd_failure.log"), Path.Combine(folder, "XenDesktop Installation.log"));
            // Passing null leaves the MSI log out to reach the "not found" branch; passing "."
            // places it directly in folder, because combining with "." names folder itself.
            if (msiLogFolder != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, msiLogFolder));
                File.Copy(Paths.Data("vda_1920.log"), Path.Combine(folder, msiLogFolder, MsiLogName));
            }
            return folder;
        }

        [Fact]
        public void MetainstallerFolderLeadsToTheFailingMsiLog()
        {
            string folder = MetainstallerFolder(Paths.NewFolder());
            // With "-upload no" and no registry override, nothing is uploaded, so only the local
            // analysis and JSON output are checked.
            RunResult run = Cli.Run(new[] { "-metainstallerlogfolder", folder, "-upload", "no" });
            Assert.Contains("$ERR$: Recording installation failure", run.Output);
            Assert.Contains("Failing Binary: VdaMonitorPlugin_x64.msi", run.Output);
            Assert.Contains("Failure Error Code: 1920", run.Output);
            // The JSON record takes the MSI log's name with a .json extension and is written
            // beside it.
            Assert.True(File.Exists(Path.Combine(folder, "MSI Log Files", "VdaMonitorPlugin_x64.json")));

            // Given only a top folder as a bare argument, the tool must find the metainstaller log
            // in the fixed two-level subfolder beneath it.
            string top = Paths.NewFolder();
            MetainstallerFolder(Path.Combine(top, "Obrotro", "XenDesktop Installer"));
            Assert.Contains("Failure Error Code: 1920", Cli.Run(new[] { top }).Output);
        }

        [Fact]
        public void FolderOptionKeepsALeadingShareAndMayHaveNoValue()
        {
            string folder = Paths.NewFolder();
            MetainstallerFolder(Path.Combine(folder, "\\\\share"));
            var handler = new CommandLineHandler();
            string previous = Environment.CurrentDirectory;
            // The current directory is process-wide, so it is switched only around Process and
            // restored in finally, even if Process throws.
            Environment.CurrentDirectory = folder;
            try
            {
                // ConsoleOutput.Of keeps the printed text out of the test; only the resulting
                // MsiLogFilePath is checked.
                ConsoleOutput.Of(() => handler.Process(new[] { "-metainstallerlogfolder", "\\\\share\\" }));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
            Assert.EndsWith(MsiLogName, handler.MsiLogFilePath);

            // The option is followed directly by another option, so no folder value is taken; the
            // run reports the missing metainstaller log and exits with FailedInvalidCommandLine.
            RunResult run = Cli.Run(new[] { "-metainstallerlogfolder", "-upload", "no" });
            Assert.Contains("XenDesktop Installation.log not found....", run.Output);
            Assert.Equal((int)AnalysisResult.FailedInvalidCommandLine, run.ExitCode);
        }

        [Fact]
        public void WithoutArgumentsTheLastNumberedTempFolderIsSearched()
        {
            string temp = Paths.NewFolder();
            // Folder "1" has the subfolder but no log, while "2" has a full fixture; the JSON
            // written beside the MSI log in "2" shows that the higher-numbered folder was used.
            Directory.CreateDirectory(Path.Combine(temp, "1", "Obrotro", "XenDesktop Installer"));
            string second = MetainstallerFolder(Path.Combine(temp, "2", "Obrotro", "XenDesktop Installer"));
            RunResult run = Cli.Run(new[] { "-upload", "no" }, tempDir: temp);
            Assert.Contains("Failure Error Code: 1920", run.Output);
            Assert.True(File.Exists(Path.Combine(second, "MSI Log Files", "VdaMonitorPlugin_x64.json")));
        }

        /// <summary>
        /// The local msiLogFile is needed because a lambda cannot assign the method's own out
        /// parameter; the console text printed during the call is returned through output.
        /// </summary>
        private static string ProcessXDMILog(string folder, out string output)
        {
            string msiLogFile = null;
            output = ConsoleOutput.Of(() => Util.ProcessXDMILog(folder, out msiLogFile));
            return msiLogFile;
        }

        /// <summary>
        /// Writes the given lines as the metainstaller log in a fresh folder, so a test controls
        /// its content exactly.
        /// </summary>
        private static string WithLog(params string[] lines)
        {
            string folder = Paths.NewFolder();
            File.WriteAllLines(Path.Combine(folder, "XenDesktop Installation.log"), lines);
            return folder;
        }

        [Fact]
        public void OutcomesWithoutAnMsiLog()
        {
            // Each of these three logs names no MSI log, so an empty path comes back. An exit
            // followed by a Success result reports no errors. An Enter with no exit counts as
            // incomplete. An $EXC$ line reports a metainstaller exception and points to the temp
            // logs.
            Assert.Equal("", ProcessXDMILog(WithLog("Start of new log", "12:00:01.000 $DBG$: PROC  : XenDesktopSetup:InstallComponent: Exit", "12:00:42.000 $DBG$: InstallationManager returned Success"), out string output));
            Assert.Contains("No Errors Detected", output);

            Assert.Equal("", ProcessXDMILog(WithLog("Start of new log", "12:00:01.000 $DBG$: PROC  : XenDesktopSetup:InstallComponent: Enter"), out output));
            Assert.Contains("Installation probably did not complete", output);

            Assert.Equal("", ProcessXDMILog(WithLog("Start of new log", "12:00:02.000 $DBG$: Loading configuration",
                "12:00:03.000 $EXC$: System.IO.FileNotFoundException: Could not find file 'C:\\x\\config.xml'.", "12:00:03.000 $EXC$:    at XenDesktopSetup.Configuration.Load()"), out output));
            Assert.Contains("Exception occurred in Metainstaller", output);
            Assert.Contains("Check logs under %TEMP%\\Obrotro directory", output);
        }

        [Fact]
        public void MsiLogIsFoundInTheFolderOrInMsiLogFiles()
        {
            string folder = MetainstallerFolder(Paths.NewFolder(), ".");
            Assert.Equal(Path.Combine(folder, MsiLogName), ProcessXDMILog(folder, out string output));
            Assert.Contains("Failing MSI Log file: " + MsiLogName, output);

            folder = MetainstallerFolder(Paths.NewFolder());
            Assert.Equal(Path.Combine(folder, "MSI Log Files", MsiLogName), ProcessXDMILog(folder, out output));

            // With no MSI log present, only the bare file name is returned, with a "not found"
            // message.
            folder = MetainstallerFolder(Paths.NewFolder(), null);
            Assert.Equal(MsiLogName, ProcessXDMILog(folder, out output));
            Assert.Contains("MSI log file " + MsiLogName + " not found. Exiting...", output);
        }
    }
}
