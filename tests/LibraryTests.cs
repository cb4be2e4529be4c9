/*
 * Calls the analyser's public static members in process and checks their results across several
 * areas. These are log processing under different trigger sources, report output, setup API log
 * analysis, version parsing and ranges, registry and text helpers, and reading a component owner
 * from a calling program's app settings. Most calls change static state, so order matters inside a
 * test, for example processing before ResetObject.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// L1 to L4: the public calls that other tools make.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void CallerTriggersTakeTheInstallTypeFromTheCommandLineAndResetClears()
        {
            string log = Path.Combine(Paths.NewFolder(), "remove.log");
            // Adding REMOVE=ALL before CURRENTDIRECTORY= in the log's command line makes the
            // SmartCheck run report a Remove install type.
            File.WriteAllText(log, File.ReadAllText(Paths.Data("vda_1920.log")).Replace("CURRENTDIRECTORY=", "REMOVE=ALL CURRENTDIRECTORY="));
            MsiLogAnalyzer.LoadResources();
            MsiLogAnalyzer.ProcessMsiLog(log, true, TriggerSource.SmartCheck, 0);
            Assert.Equal(InstallType.Remove, MsiLogAnalyzer.MsiErrorInfoInstance.TheInstallType);

            // The LogTool run on the unchanged log reads Install, and the analysis sets OSBit to
            // 2, the 64-bit value.
            MsiLogAnalyzer.ProcessMsiLog(Paths.Data("vda_1920.log"), true, TriggerSource.LogTool, 1);
            Assert.Equal(InstallType.Install, MsiLogAnalyzer.MsiErrorInfoInstance.TheInstallType);
            Assert.Equal("1920", MsiLogAnalyzer.MsiErrorInfoInstance.ErrorCode);
            Assert.Equal(2, EnvironmentInfo.OSBit);

            // ResetObject sets the error and product fields to null, and both OSBit and TriggerSrc
            // back to 0.
            MsiLogAnalyzer.ResetObject();
            Assert.Null(MsiLogAnalyzer.MsiErrorInfoInstance.ErrorCode);
            Assert.Null(MsiLogAnalyzer.MsiInfoInstance.ProductMsi);
            Assert.Equal(0, EnvironmentInfo.OSBit);
            Assert.Equal(0, MsiLogAnalyzer.TriggerSrc);
        }

        [Fact]
        public void AnalysisOutputIsWrittenUnderReports()
        {
            string folder = Paths.NewFolder();
            string previous = Environment.CurrentDirectory;
            // The report goes under Reports in the current directory, so the test switches to a
            // new folder and restores the old one in finally.
            Environment.CurrentDirectory = folder;
            try
            {
                MsiLogAnalyzer.GenerateAnalysisOutput("{\"mErr\":1920}");
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
            // Exactly one file matches the pattern, and it holds the given JSON unchanged.
            string report = Assert.Single(Directory.GetFiles(Path.Combine(folder, "Reports"), "MsiLogAnalyerCheckOutput_*.json"));
            Assert.Equal("{\"mErr\":1920}", File.ReadAllText(report));
        }

        [Fact]
        public void SetupApiLogShowsTheFailingDeviceSection()
        {
            string folder = Paths.NewFolder();
            string setupApiLog = Path.Combine(folder, "setupapi.dev.log");
            File.Copy(Paths.Data("setupapi.dev.log"), setupApiLog);
            string msiLog = Paths.CopyLog("vda_1920.log", folder);
            // The record carries a driver .inf path in ActionData and a start time; the expected
            // lines name the device ROOT\CTXFOO\0000.
            var failure = new MsiErrorInfo { ActionData = "\"C:\\Program Files\\Obrotro\\Drivers\\ctxfoo.inf\" /install", ActionStartTime = new DateTime(2020, 5, 7, 14, 3, 15) };

            // Passing either the folder or the MSI log path inside it finds the setupapi.dev.log
            // beside them.
            foreach (string argument in new[] { folder, msiLog })
            {
                string output = ConsoleOutput.Of(() => new SetupApiLogAnalyzer().AnalyzeAndPrint(failure, new[] { argument }, msiLog));
                Assert.Contains("Found setup api log " + setupApiLog, output);
                Assert.Contains("!!!  dvi: Install Device failed. Error = 0x800f0203", output);
                Assert.Contains("Failing Device Operation: Install Device - ROOT\\CTXFOO\\0000", output);
                Assert.Contains("Failing Device Exit Code: 0x800f0203", output);
            }

            // With no arguments it turns to the Windows Inf folder path, which is absent here, and
            // prints that it is exiting.
            string fallback = ConsoleOutput.Of(() => new SetupApiLogAnalyzer().AnalyzeAndPrint(failure, new string[0], msiLog));
            Assert.Contains("Analyzing setup api log C:\\Windows\\Inf\\setupapi.dev.log", fallback);
            Assert.Contains("Couldn't found setupapi.dev.log file.Exiting...", fallback);
        }

        [Fact]
        public void VersionStringsAreValidatedAndParsed()
        {
            // Validate accepts a dotted version of several parts, but not a single number or null.
            Assert.True(CtxVersion.Validate("1.0.3000.1234"));
            Assert.False(CtxVersion.Validate("1"));
            Assert.False(CtxVersion.Validate(null));
            Assert.Equal("1.2.3", CtxVersion.ParseVersionString("1.2.3"));
            // Spaces, tabs and line breaks around the version are trimmed, and five parts throw
            // ArgumentException.
            Assert.Equal("1.0.3000.1234", CtxVersion.ParseVersionString("   \t1.0.3000.1234\r\n    "));
            Assert.Throws<ArgumentException>(() => CtxVersion.ParseVersionString("1.2.3.4.5"));
            Assert.True(CtxVersion.TryParse("6.3.9600.0", out Version version));
            Assert.Equal(new Version(6, 3, 9600, 0), version);
            // On failure TryParse also sets its out value to null.
            Assert.False(CtxVersion.TryParse("abc", out version));
            Assert.Null(version);
            // ConvertOSVersionString pulls the dotted version out of surrounding text, and returns
            // null for an empty string.
            Assert.Equal(new Version(6, 2, 9200, 0), CtxVersion.ConvertOSVersionString("Microsoft Windows NT 6.2.9200.0 (unapproved)"));
            Assert.Equal(new Version(6, 3, 9600, 0), CtxVersion.ConvertOSVersionString(" 6.3.9600.0 "));
            Assert.Null(CtxVersion.ConvertOSVersionString(""));
        }

        [Fact]
        public void VersionRangesAndWildcardEquality()
        {
            var range = new VersionRange("7.15", "7.20");
            Assert.True(range.Contains("7.15.0.0"));
            Assert.False(range.Contains("7.20"));
            Assert.False(range.Contains("bad"));
            Assert.True(new VersionRange(null, "7.20").Contains(new Version(1, 0)));
            Assert.False(new VersionRange("7.15", null).Contains(new Version(7, 14)));
            Assert.True(new VersionRange("7.15", "7.15").Contains(new Version(7, 15, 1, 2)));
            Assert.False(range.Contains((Version)null));

            var comparer = new CtxVersionComparer();
            Assert.True(comparer.Equals(new Version(7, 15), new Version(7, 15, 3)));
            Assert.False(comparer.Equals(new Version(7, 15, 2), new Version(7, 15, 3)));
            Assert.True(comparer.Equals(new Version(7, 15, 3), new Version(7, 15, 3, 9)));
            Assert.False(comparer.Equals(null, new Version(1, 0)));
        }

        [Fact]
        public void RegistryValuesAreSetReadCheckedAndDeleted()
        {
            const string Key = @"SOFTWARE\Obrotro\CyreNiaTests";
            // Values go into a test key, and the finally block deletes both of them.
            RegistryUtilities.SetRegValue(Key, "Count", 5, RegistryValueKind.DWord);
            RegistryUtilities.SetRegValue(Key, "Name", "Monitor", RegistryValueKind.String);
            try
            {
                Assert.Equal(5, RegistryUtilities.GetRegValue(Key, "Count"));
                Assert.True(RegistryUtilities.CheckRegValue(Key, "Count", 5));
                Assert.False(RegistryUtilities.CheckRegValue(Key, "Count", 6));
                // String checks ignore case, so Monitor matches MONITOR.
                Assert.True(RegistryUtilities.CheckRegValue(Key, "Name", "MONITOR"));
                Assert.True(RegistryUtilities.CheckRegKeyExists(Key));
                Assert.True(RegistryUtilities.CheckRegKeyRegValueExists(Key, "Count"));

                Assert.True(RegistryUtilities.DeleteRegValue(Key, "Count"));
                Assert.Null(RegistryUtilities.GetRegValue(Key, "Count"));
                Assert.False(RegistryUtilities.CheckRegKeyRegValueExists(Key, "Count"));
                Assert.False(RegistryUtilities.CheckRegKeyExists(Key + @"\Missing"));
                // Deleting from a missing key returns false instead of throwing.
                Assert.False(RegistryUtilities.DeleteRegValue(Key + @"\Missing", "Count"));
            }
            finally
            {
                RegistryUtilities.DeleteRegValue(Key, "Count");
                RegistryUtilities.DeleteRegValue(Key, "Name");
            }
        }

        [Fact]
        public void LogTextHelpers()
        {
            // FindToken returns the text between the markers. When the end marker is absent it
            // returns everything after the start, and when the start is absent it returns null.
            Assert.Equal("b", Util.FindToken("a {b} c", "{", "}"));
            Assert.Equal("b} c", Util.FindToken("a {b} c", "{", "]"));
            Assert.Null(Util.FindToken("a b", "{", "}"));
            // FindErrorCode finds 0x80070005 in the first string and 1920 in 'Error 1920.', and
            // returns Unknown when it finds no code.
            Assert.Equal("0x80070005", Util.FindErrorCode("failed with 0x80070005 (1603)"));
            Assert.Equal("1920", Util.FindErrorCode("Error 1920. Service"));
            Assert.Equal("Unknown", Util.FindErrorCode("no code"));
            Assert.Equal("Foo_x64.msi", Util.FindBinaryName("Installing 'C:\\x\\Foo_x64.msi'"));
            Assert.Equal("UnknownBinary", Util.FindBinaryName("nothing"));
            Assert.Equal("ctxfoo.inf", Util.FindDriverName("\"C:\\drivers\\ctxfoo.inf\" /install"));
            Assert.Null(Util.FindDriverName("no driver"));
            // ProcessPaths keeps each path's file name but replaces its folder with <somepath>;
            // the temp file name is also replaced, with <somefile.tmp>.
            Assert.Equal("Cannot open <somepath>\\wfica.dll and <somepath>\\<somefile.tmp>", Util.ProcessPaths("Cannot open C:\\Program Files\\Obrotro\\wfica.dll and C:\\Windows\\Installer\\MSI1A2B.tmp"));
        }

        [Fact]
        public void FileAfterAMatchNamedLikeTheActionIsFound()
        {
            ObjectCategory category = ObjectCategory.Other;
            string actionObject = null;
            // The action named in the message is followed by a quoted file, which becomes a File
            // object.
            Util.IdentifyActionObjectCategory("Action CA_Setup.exe could not open 'config.xml'", "1603", "CA_Setup.exe", ref category, ref actionObject);
            Assert.Equal(ObjectCategory.File, category);
            Assert.Equal("config.xml", actionObject);
        }

        [Fact]
        public void ComponentOwnerComesFromTheCallersAppSettings()
        {
            string folder = Paths.NewFolder();
            string library = Path.Combine(folder, "CyreNia.exe");
            File.Copy(Path.Combine(Paths.ProgramDir, "CyreNia.exe"), library);
            string caller = Path.Combine(folder, "caller.exe");
            // Compiles a small caller exe that references a copy of CyreNia.exe placed beside it,
            // so FindComponentOwner runs with the caller's own config as its app settings.
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new[] { library }, caller) { GenerateExecutable = true },
                "class Caller { static void Main(string[] names) { foreach (var name in names) System.Console.WriteLine(Obrotro.MSILogAnalyzer.Util.FindComponentOwner(name)); } }");
            Assert.Empty(compiled.Errors);
            // The key VDAMONITORPLUGIN maps to x:Monitoring Team. The output shows the owner taken
            // from the part after the colon and matched through the package name
            // VdaMonitorPlugin_x64.msi, while a name with no key gives Unknown Msi Owner.
            File.WriteAllText(caller + ".config", "<configuration><appSettings><add key=\"VDAMONITORPLUGIN\" value=\"x:Monitoring Team\" /></appSettings></configuration>");

            string output = Cli.Mono(caller, new[] { "VdaMonitorPlugin_x64.msi", "setup.exe" }).Output;
            // Output is split on \n, the line ending Console.WriteLine gives under Mono on a Unix
            // system.
            Assert.Equal(new[] { "Monitoring Team", "Unknown Msi Owner" }, output.Trim().Split('\n'));
        }
    }
}
