/*
 * Drives the analyser in process on small synthetic verbose logs to pin down which line is taken
 * as the failure. Analyse wraps the given lines in a fixed header and footer, resets the
 * analyser's static state, loads its resources, processes the file and returns the shared
 * MsiErrorInfoInstance. Identify calls IdentifyActionObjectCategory directly after clearing its
 * two static outputs, and the last test calls ErrorTroubleshooter.FindResolution with hand-built
 * records.
 */
using System.IO;
using Obrotro.MSILogAnalyzer.ErrorTroubleshooting;
using Xunit;

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// The rules ProcessMsiLog uses to find the failing action, error code and object, and the
    /// resolution lookup.
    /// </summary>
    public class AnalysisRuleTests
    {
        /// <summary>
        /// Prefix in the form of a server-side log line, put before the lines that the rules are
        /// expected to read as coming from the server process.
        /// </summary>
        private const string Server = "MSI (s) (C0:D4) [14:03:15:000]: ";

        /// <summary>
        /// Analyses a failed IcaTS_x64.msi log holding the given lines.
        /// </summary>
        private static MsiErrorInfo Analyse(params string[] lines)
        {
            // Each call writes into a new folder, so calling Analyse twice in one test never
            // reuses a file.
            string log = Path.Combine(Paths.NewFolder(), "rule.log");
            // The header names the package IcaTS_x64.msi, and the footer gives 1603 both as the
            // installer status and as the MainEngineThread return. Every log built here is
            // therefore a failed install, and only the lines in between differ from test to test.
            File.WriteAllText(log, "=== Verbose logging started: 5/7/2020  14:03:09  Build type: SHIP UNICODE 5.00.10011.00  Calling process: C:\\Windows\\system32\\msiexec.exe ===\n"
                + "MSI (c) (A4:B8) [14:03:09:130]: Package name extracted from package path: 'IcaTS_x64.msi'\n"
                + string.Join("\n", lines) + "\n"
                + "MSI (s) (C0:D4) [14:05:21:010]: Windows Installer installed the product. Product Name: Obrotro ICA. Product Version: 7.15.0.0. Product Language: 1033. Manufacturer: Obrotro Systems, Inc.. Installation success or error status: 1603.\n"
                + "MSI (c) (A4:B8) [14:05:22:000]: MainEngineThread is returning 1603\n"
                + "=== Verbose logging stopped: 5/7/2020  14:05:22 ===\n");
            // Results live in static members, so resetting before loading and processing keeps an
            // earlier Analyse call's findings out of this one.
            MsiLogAnalyzer.ResetObject();
            MsiLogAnalyzer.LoadResources();
            MsiLogAnalyzer.ProcessMsiLog(log, true, TriggerSource.Standalone, 0);
            return MsiLogAnalyzer.MsiErrorInfoInstance;
        }

        [Fact]
        public void ProductErrorLineGivesCodeVendorActionAndCommand()
        {
            MsiErrorInfo info = Analyse(
                "Action start 14:03:11: InstallExecute.",
                Server + "Product: Obrotro ICA -- Error 1722. There is a problem with this Windows Installer package. A program run as part of the setup did not finish as expected. Contact your support personnel or package vendor.  Action CA_Foo, location: C:\\x\\foo.exe, command: \"C:\\x\\foo.exe\" -d",
                "Action ended 14:05:20: InstallExecute. Return value 3.");
            // The code comes from the 'Product: ... -- Error 1722.' line and the action is the
            // name after 'Action'. Operation is the text after 'command:', with its quotes kept.
            Assert.Equal("1722", info.ErrorCode);
            Assert.Equal("CA_Foo", info.Action);
            Assert.Equal("\"C:\\x\\foo.exe\" -d", info.Operation);
        }

        [Fact]
        public void CustomActionReturnCodeIsTakenUnless1603FollowsAnotherError()
        {
            // These four lines schedule CA_InstallWmiPlugin with Target CAQuietExec and its
            // CustomActionData, then invoke that entry point. Both halves of the test reuse them
            // and differ only in the lines that follow.
            string[] scheduled =
            {
                "Action start 14:03:11: InstallExecute.",
                Server + "Executing op: ActionStart(Name=CA_InstallWmiPlugin,Description=Installing WMI plugin,)",
                Server + "Executing op: CustomActionSchedule(Action=CA_InstallWmiPlugin,ActionType=3073,Source=BinaryData,Target=CAQuietExec,CustomActionData=\"C:\\x\\wmi.exe\" -i)",
                "MSI (s) (C0!E8) [14:03:16:000]: Invoking remote custom action. DLL: C:\\Windows\\Installer\\MSI1A2B.tmp, Entrypoint: CAQuietExec",
            };
            const string Failed = "Action ended 14:05:20: InstallExecute. Return value 3.";

            MsiErrorInfo info = Analyse(scheduled[0], scheduled[1], scheduled[2], scheduled[3],
                "CustomAction CA_InstallWmiPlugin returned actual error code 1630 (note this may not be 100% accurate if translation happened inside sandbox)", Failed);
            // The custom action's own return line is the only error here, so 1630 is taken.
            // Operation comes from the entry point CAQuietExec, and ActionData comes from
            // CustomActionData.
            Assert.Equal("1630", info.ErrorCode);
            Assert.Equal("CA_InstallWmiPlugin", info.Action);
            Assert.Equal("CAQuietExec", info.Operation);
            Assert.Equal("\"C:\\x\\wmi.exe\" -i", info.ActionData);

            info = Analyse(scheduled[0], scheduled[1], scheduled[2], scheduled[3],
                "CAQuietExec:  Error 0xffffffff: Command line returned an error.",
                "CustomAction CA_InstallWmiPlugin returned actual error code 1603 (note this may not be 100% accurate if translation happened inside sandbox)", Failed);
            // When the action returns 1603 after a CAQuietExec line has already logged an error,
            // that earlier hex code is kept instead.
            Assert.Equal("0xffffffff", info.ErrorCode);
            Assert.Equal("CTX207617", MsiLogAnalyzer.TroubleshootInfoInstance.KBArticle);
            // The expected number is 4294967295 as a long, so the hex text is not read as a
            // negative 32-bit value.
            Assert.Equal(0xffffffffL, DataParser.Convert().MsiErrorCode);
        }

        [Fact]
        public void CustomActionTranslatedToSuccessIsNotTheFailure()
        {
            MsiErrorInfo info = Analyse(
                "Action start 14:03:11: InstallExecute.",
                Server + "Executing op: ActionStart(Name=CA_Optional,Description=Optional step,)",
                Server + "Executing op: CustomActionSchedule(Action=CA_Optional,ActionType=3073,Source=BinaryData,Target=OptionalStep,CustomActionData=optional)",
                "MSI (s) (C0!E8) [14:03:16:000]: Invoking remote custom action. DLL: C:\\Windows\\Installer\\MSI1A2B.tmp, Entrypoint: OptionalStep",
                "CustomAction CA_Optional returned actual error code 1603 but will be translated to success due to continue marking",
                Server + "Product: Obrotro ICA -- Error 1722. There is a problem with this Windows Installer package. A program run as part of the setup did not finish as expected. Contact your support personnel or package vendor.  Action CA_Real, location: C:\\x\\real.exe",
                "Action ended 14:05:20: InstallExecute. Return value 3.");
            // The custom action line marked as translated to success is passed over, so the later
            // 1722 product error for CA_Real is the failure. That line has no 'command:' text, so
            // Operation stays empty.
            Assert.Equal("1722", info.ErrorCode);
            Assert.Equal("CA_Real", info.Action);
            Assert.Equal("", info.Operation);
        }

        [Fact]
        public void DebugErrorAfterReturnValue3CountsOnlyForTheExecutingAction()
        {
            MsiErrorInfo info = Analyse(
                "Action start 14:03:11: CA_Foo.",
                "Info 2898: starting CA_Foo",
                "Action ended 14:05:20: CA_Foo. Return value 3.",
                "DEBUG: Error 2896:  Executing action CA_Foo failed.");
            // A DEBUG error that names the action which just ended with Return value 3 is taken as
            // the failure.
            Assert.Equal("2896", info.ErrorCode);
            Assert.Equal("CA_Foo", info.Action);

            info = Analyse(
                "Action start 14:03:11: CA_Foo.",
                "Info 2898: starting CA_Foo",
                "Action ended 14:05:20: CA_Foo. Return value 3.",
                "DEBUG: Error 2826:  Control Line1 on dialog SetupDialog extends beyond the boundaries of the dialog.");
            // A DEBUG error that does not name the executing action is ignored, which leaves 1603,
            // the return code given in the footer.
            Assert.Equal("1603", info.ErrorCode);
        }

        [Fact]
        public void FailureWithoutReturnValue3OrLangIdKeepsTheProductError()
        {
            // With no Return value 3 line, the product error line still supplies 1920.
            Assert.Equal("1920", Analyse(Server + "Product: Obrotro ICA -- Error 1920. Service 'Obrotro Monitor Plugin' (MonitorPluginSvc) failed to start.").ErrorCode);
        }

        [Fact]
        public void StackTraceIsCollectedFromTheFollowingMessages()
        {
            const string Exception = "System.Reflection.TargetInvocationException: Exception has been thrown by the target of an invocation. ---> System.UnauthorizedAccessException: Access to the path is denied.";
            // The exception text on the line after 'Exception thrown by custom action:' becomes a
            // StackTrace object, keeping only the innermost part after the last '--->'.
            MsiErrorInfo info = Analyse("Action start 14:03:11: CA_Foo.", "Exception thrown by custom action:", Exception, "Action ended 14:05:20: CA_Foo. Return value 3.");
            Assert.Equal(ObjectCategory.StackTrace, info.ActionObjectCategory);
            Assert.Equal("System.UnauthorizedAccessException: Access to the path is denied.", info.ActionObjectInfo);

            info = Analyse("Action start 14:03:11: CA_Foo.", "Exception thrown by custom action:", Exception, "", "   at Obrotro.Setup.CA.Run()", "   --- End of inner exception stack trace ---", "Action ended 14:05:20: CA_Foo. Return value 3.");
            // The following lines are joined with ';'. The blank line gives an empty entry, the
            // frame loses its leading 'at ', and the end-of-inner-exception marker does not appear
            // in the result.
            Assert.Equal("System.UnauthorizedAccessException: Access to the path is denied.;;Obrotro.Setup.CA.Run()", info.ActionObjectInfo);
        }

        private static (ObjectCategory, string) Identify(string message, string errorCode, string action = "CA_Foo")
        {
            // IdentifyActionObjectCategory writes into these static members, so they are set to
            // Other and null first; otherwise a message that matches no rule would show the
            // previous call's result.
            MsiLogAnalyzer.ObjectCategoryInstance = ObjectCategory.Other;
            MsiLogAnalyzer.ActionObjectInfoInstance = null;
            MsiLogAnalyzer.IdentifyActionObjectCategory(message, errorCode, action);
            return (MsiLogAnalyzer.ObjectCategoryInstance, MsiLogAnalyzer.ActionObjectInfoInstance);
        }

        [Fact]
        public void ActionObjectCategories()
        {
            // Each case pairs a message with its code and expects the category and object pulled
            // from it. In order these are: the key after 'Could not open key:', the bare file name
            // from a source path, the quoted service display name, the innermost exception, the
            // program after 'command:', and a quoted file in a DEBUG line.
            Assert.Equal((ObjectCategory.Registry, "HKEY_LOCAL_MACHINE\\Software\\Obrotro\\ICA"),
                Identify("Product: Obrotro ICA -- Error 1402. Could not open key: HKEY_LOCAL_MACHINE\\Software\\Obrotro\\ICA.  Verify that you have sufficient access to that key.", "1402"));
            Assert.Equal((ObjectCategory.File, "foo.cab"),
                Identify("Product: Obrotro ICA -- Error 1308. Source file not found: D:\\setup\\foo.cab.  Verify that the file exists.", "1308"));
            Assert.Equal((ObjectCategory.Service, "Obrotro Monitor Plugin"),
                Identify("Product: Obrotro VDA -- Error 1920. Service 'Obrotro Monitor Plugin' (MonitorPluginSvc) failed to start.", "1920"));
            Assert.Equal((ObjectCategory.StackTrace, "System.UnauthorizedAccessException: Access to the path is denied."),
                Identify("Exception thrown by custom action: System.Reflection.TargetInvocationException ---> System.UnauthorizedAccessException: Access to the path is denied.", "1603"));
            Assert.Equal((ObjectCategory.File, "ctxsetup.exe"),
                Identify("Product: Obrotro ICA -- Error 1721. There is a problem with this Windows Installer package. Action CA_Foo, location: C:\\x\\, command: ctxsetup.exe -install", "1721"));
            Assert.Equal((ObjectCategory.File, "wfica.dll"),
                Identify("DEBUG: Error 2753:  The File 'wfica.dll' is not marked for installation.", "2753"));
        }

        [Fact]
        public void ResolutionIsExactForKnownSignaturesAndGenericOtherwise()
        {
            var troubleshooter = new ErrorTroubleshooter();
            // An exact match fits package, code, action and operation to a known signature. The
            // second record also carries stack frames joined by ';'.
            Assert.Equal("CTX209255", troubleshooter.FindResolution(new MsiErrorInfo("VdaMonitorPlugin_x64.msi", "1920", "StartServices", "ServiceControl")).KBArticle);
            Assert.Equal("CTX207868", troubleshooter.FindResolution(new MsiErrorInfo("ObrotroStoreFront-x64.msi", "1603", "SnapshotConfiguration", "SnapshotConfiguration", ObjectCategory.StackTrace,
                "System.IO.__Error.WinIOError(Int32 errorCode, String maybeFullPath);System.IO.File.InternalCopy(String sourceFileName, String destFileName, Boolean overwrite, Boolean checkHost)")).KBArticle);

            TroubleshootInfo generic = troubleshooter.FindResolution(new MsiErrorInfo("VdaMonitorPlugin_x64.msi", "1920", "StartServices", "OtherOperation"));
            // Changing only the operation to an unknown one still returns an article for the
            // error, rather than nothing.
            Assert.Equal("CTX226932", generic.KBArticle);
            // With the package name lower-cased and no stack frames, the lookup returns a
            // different article from the exact match above.
            Assert.Equal("CTX201213", troubleshooter.FindResolution(new MsiErrorInfo("obrotrostorefront-x64.msi", "1603", "SnapshotConfiguration", "SnapshotConfiguration")).KBArticle);
        }
    }
}
