/*
 * Runs one MSI log analysis from the console and turns the outcome into the process exit code.
 * Main shows the header, loads resources, parses arguments and may check for a newer tool version.
 * It then calls MsiLogAnalyzer.ProcessMsiLog and reads the results back from MsiLogAnalyzer's
 * static instances to print them, save a json bundle and write a text report. Each stage catches
 * its own exceptions, records an AnalysisResult and a "Ret:...;Exc:..." string, and lets later
 * stages run. PrintUsage and ProcessCommandline are separate helpers that resolve a log path from
 * a file, a folder or numbered temp folders.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Reflection;

namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Primary program entry class
    /// </summary>
    class Program
    {
        /// <summary>
        /// int main
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // ret only ever moves from Success to a failure code, and the last failure recorded
            // wins; it becomes the process exit code.
            AnalysisResult ret = AnalysisResult.Success;
            // Stays empty unless the json step below runs; the upload step near the end tests for
            // empty to decide whether it must serialize the bundle itself.
            string jsonString = "";
            CommandLineHandler cmdLineArgs = new CommandLineHandler();
            // Declared before the try, like cmdLineArgs, so the outer catch and the upload step
            // after it can still reach them; the parsing step may replace this bundle with a new
            // one.
            DataBundle troubleshootDataBundle = new DataBundle();
            try
            {
                MsiInfo msiInfoObj = new MsiInfo();
                MsiErrorInfo msiErrorInfoObj = new MsiErrorInfo();

                // Header and resources come before argument parsing, and all three sit in the
                // outer try, so a failure here ends up as AnalysisResult.Failed.
                CommandLineHandler.DisplayHeader();
                MsiLogAnalyzer.LoadResources();

                cmdLineArgs.Process(args);

                //SessionId for metanstaller and SelfupdateChecker is optional only MsiLog Path is mandatory
                MsiLogAnalyzer.SessionId = cmdLineArgs.SessionGuid;
                // Only runs without a session GUID check the tool version, which is read from the
                // entry assembly's file version and compared through the update URL.
                if (!cmdLineArgs.SessionGuidCheck)
                {
                    try
                    {
                        SelfUpdateChecker selfUpdateChecker = new SelfUpdateChecker(MLAConstants.MlaSecureUpdateUrl, MsiLogAnalyzer.ToolXmlSchema, CommonUtils.GetAssemblyFileVersion(Assembly.GetEntryAssembly(), ".exe"));
                        selfUpdateChecker.CheckForUpdate();

                        if (selfUpdateChecker.IsUpdateAvailable)
                        {
                            Console.WriteLine("Detected old version of the tool. A New version containing fixes/enhancements is available.");
                            Console.WriteLine("Press '1' to proceed to the tool download page or any other key to proceed using the current version of the tool");
                            Console.WriteLine();
                            // Blocks for one key press; '1' opens the update page and exits with
                            // code 2 before any analysis, and any other key continues with the
                            // current tool.
                            ConsoleKeyInfo resp = Console.ReadKey();
                            if (resp.KeyChar == '1')
                            {
                                System.Diagnostics.Process.Start(selfUpdateChecker.UpdateUrl);
                                Environment.Exit(2);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Got non fatal error while checking for an update to the tool. Continuing. ");
                        CommonUtils.PrintException(e, "update check");
                        // Non-fatal: the failure goes into ret and into both info strings as
                        // "Ret:FailedUpdateCheck;Exc:<message>", and analysis still runs; any
                        // later failure overwrites ret.
                        ret = AnalysisResult.FailedUpdateCheck;
                        MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr = troubleshootDataBundle.MsiActionInfo = "Ret:" + ret.ToString() + ";Exc:" + e.Message;
                    }
                }

                // Without a log path nothing is analyzed, but the upload step at the end still
                // runs if it is enabled.
                if (String.IsNullOrEmpty(cmdLineArgs.MsiLogFilePath))
                {
                    ret = AnalysisResult.FailedInvalidCommandLine;
                    MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr = troubleshootDataBundle.MsiActionInfo = "Ret:" + ret.ToString();
                }
                else
                {
                    try
                    {
                        // MetaInstaller mode needs both a session GUID and a mode; Int32.Parse
                        // throws on a non-numeric mode such as "x", which the catch below turns
                        // into FailedDuringAnalysis. Otherwise the run is standalone with mode 0.
                        if (cmdLineArgs.SessionGuidCheck && cmdLineArgs.ModeCheck)
                        {
                            MsiLogAnalyzer.ProcessMsiLog(cmdLineArgs.MsiLogFilePath, CommonUtils.IsX64(), TriggerSource.MetaInstaller, Int32.Parse(cmdLineArgs.Mode));
                        }
                        else
                        {
                            MsiLogAnalyzer.ProcessMsiLog(cmdLineArgs.MsiLogFilePath, CommonUtils.IsX64(), TriggerSource.Standalone, 0);
                        }
                    }
                    catch (Exception e)
                    {
                        CommonUtils.PrintException(e, "doing msi log analysis");
                        ret = AnalysisResult.FailedDuringAnalysis;
                        MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr = troubleshootDataBundle.MsiActionInfo = "Ret:" + ret.ToString() + ";Exc:" + e.Message;
                    }
                    // Reporting is skipped only when analysis threw; an earlier FailedUpdateCheck
                    // still lets it run. Results are read from MsiLogAnalyzer's static instances
                    // filled by ProcessMsiLog.
                    if (ret != AnalysisResult.FailedDuringAnalysis)
                    {
                        msiInfoObj = MsiLogAnalyzer.MsiInfoInstance;
                        msiErrorInfoObj = MsiLogAnalyzer.MsiErrorInfoInstance;
                        if (!String.IsNullOrEmpty(MsiLogAnalyzer.MsiErrorInfoInstance.ErrorCode) && !MsiLogAnalyzer.MsiErrorInfoInstance.ErrorCode.Equals("0", StringComparison.OrdinalIgnoreCase)) /*Print Error Analyses only if we found failure in the msi*/
                        { Util.PrintMSILogAnalysisInfo(msiInfoObj, msiErrorInfoObj); }
                        // Resolution, KB article, json and text report are produced only for
                        // Obrotro installers.
                        if (msiInfoObj._isObrotroInstaller)
                        {
                            // TroubleshootInfoInstance may be null; Resolution and KB article are
                            // each printed only when present and non-empty.
                            if (MsiLogAnalyzer.TroubleshootInfoInstance != null && !String.IsNullOrEmpty(MsiLogAnalyzer.TroubleshootInfoInstance.Resolution))
                            {
                                Util.PrintInfo(Resources.Resources.RecommendedResolution_text, MsiLogAnalyzer.TroubleshootInfoInstance.Resolution, ConsoleColor.Black, ConsoleColor.Green);
                            }
                            if (MsiLogAnalyzer.TroubleshootInfoInstance != null && !String.IsNullOrEmpty(MsiLogAnalyzer.TroubleshootInfoInstance.KBArticle))
                            {
                                Util.PrintInfo("CTX KB Article: ", MsiLogAnalyzer.TroubleshootInfoInstance.KBArticle, ConsoleColor.Black, ConsoleColor.Green);
                            }
                            // Json is built only for a non-empty main engine return code other
                            // than "0" and "3010"; for example "1603" qualifies, "3010" does not.
                            if ((MsiLogAnalyzer.MsiInfoInstance != null && !String.IsNullOrEmpty(MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode) && !MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode.Equals("0", StringComparison.OrdinalIgnoreCase) && !MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode.Equals("3010", StringComparison.OrdinalIgnoreCase)))
                            {
                                try
                                {
                                    // Convert replaces the bundle; if it throws, the earlier
                                    // bundle is kept and only its MsiActionInfo is overwritten
                                    // with the error and stack trace.
                                    troubleshootDataBundle = DataParser.Convert();
                                }
                                catch (Exception e)
                                {
                                    CommonUtils.PrintException(e, "parsing");
                                    ret = AnalysisResult.FailedDuringDataparsing;
                                    MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr = "Ret:" + ret.ToString() +  ";Exc:" + e.Message + "," + e.StackTrace;
                                    troubleshootDataBundle.MsiActionInfo = MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr;
                                }
                                try
                                {
                                    jsonString = JsonSerialiser.ToJson(troubleshootDataBundle);
                                }
                                catch (Exception e)
                                {
                                    CommonUtils.PrintException(e, "serializing");
                                    ret = AnalysisResult.FailedDuringDataSerialization;
                                    MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr = "Ret:" + ret.ToString() + ";Exc:" + e.Message + "," + e.StackTrace;
                                    troubleshootDataBundle.MsiActionInfo = MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr;
                                    // The fallback bundle keeps just the session id and the error
                                    // string; if serializing it throws as well, the exception
                                    // leaves to the outer catch and ret becomes Failed.
                                    troubleshootDataBundle = new DataBundle()
                                    {
                                        SessionId = MsiLogAnalyzer.SessionId,
                                        MsiActionInfo = MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr
                                    };
                                    jsonString = JsonSerialiser.ToJson(troubleshootDataBundle);
                                }

                                try
                                {
                                    // Replaces the log's last extension with .json beside the log,
                                    // e.g. C:\logs\setup.log gives C:\logs\setup.json; a path with
                                    // no dot makes Substring throw, which ends as
                                    // FailedDuringJsonSaving.
                                    string jsonFileName = cmdLineArgs.MsiLogFilePath.Substring(0, cmdLineArgs.MsiLogFilePath.LastIndexOf(".")) + ".json";
                                    Console.WriteLine("Saving json file " + jsonFileName);
                                    UploadClient.Save(jsonFileName, jsonString);
                                }
                                catch (Exception e)
                                {
                                    CommonUtils.PrintException(e, "saving json");
                                    ret = AnalysisResult.FailedDuringJsonSaving;
                                    MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr = "Ret:" + ret.ToString() + ";Exc:" + e.Message + "," + e.StackTrace;
                                    troubleshootDataBundle.MsiActionInfo = MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr;
                                }
                            }
                            try
                            {
                                // The name uses the local time to the second, e.g. 14:05:09 gives
                                // mLog_140509.txt in the temp folder; File.Create overwrites a
                                // file of the same name written earlier in that second.
                                string fileName = System.IO.Path.GetTempPath() + "mLog_" + DateTime.Now.ToString("HHmmss", CultureInfo.InvariantCulture) + ".txt";
                                // The using block closes the stream also when PrintAnalysisToFile throws.
                                using (FileStream fs = System.IO.File.Create(fileName))
                                {
                                    Console.WriteLine("Troubleshooting info saved to file " + fileName);
                                    Util.PrintAnalysisToFile(fs, msiInfoObj, msiErrorInfoObj);
                                    if (fs != null)
                                    {
                                        fs.Flush();
                                        fs.Close();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                CommonUtils.PrintException(e, "saving log file");
                                // Only ret records this failure; the info strings keep their
                                // earlier value.
                                ret = AnalysisResult.FailedDuringLogSaving;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches whatever no inner catch handled, including failures in the header,
                // resource loading or argument parsing.
                CommonUtils.PrintException(e, "initializing");
                ret = AnalysisResult.Failed;
                troubleshootDataBundle.MsiActionInfo = "Ret:" + ret.ToString() + ";Exc:" + e.Message + "," + e.StackTrace;
            }
            // Exit happens only inside this block; when no upload is requested or enabled, Main
            // returns normally without the footer, with ret set as the exit code below.
            if (cmdLineArgs.UploadToCIS || RegSettings.GetSendExperienceMetrics() == 1)
            {
                // Reached when upload was requested on the command line or when the registry
                // setting read by GetSendExperienceMetrics equals 1.
                Console.WriteLine();
                Console.WriteLine("The MSI Log Failure Data points will be uploaded to Obrotro Insight Services to help improve Obrotro Products, see -help for all the upload options.");
                // Data is sent only when the main engine return code is empty or not "0"/"3010",
                // so a run with either of those codes uploads nothing.
                if (String.IsNullOrEmpty(MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode) || (!MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode.Equals("0", StringComparison.OrdinalIgnoreCase) && !MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode.Equals("3010", StringComparison.OrdinalIgnoreCase)))
                {
                    // Json is still empty when the report step skipped it, e.g. for a missing log
                    // path or an installer the report step does not cover; the current bundle,
                    // possibly holding only MsiActionInfo, is serialized here.
                    if (String.IsNullOrEmpty(jsonString))
                    {
                        try
                        {
                            jsonString = JsonSerialiser.ToJson(troubleshootDataBundle);
                        }
                        catch (Exception e)
                        {
                            CommonUtils.PrintException(e, "serializing");
                            ret = AnalysisResult.FailedDuringDataSerialization;
                            troubleshootDataBundle.MsiActionInfo = "Ret:" + ret.ToString() + ";Exc:" + e.Message + "," + e.StackTrace;
                        }
                    }
                    try
                    {
                        // If serialization above failed, jsonString is still empty when it is
                        // passed here.
                        UploadClient.UploadAnonymously(jsonString);
                    }
                    catch (Exception e)
                    {
                        CommonUtils.PrintException(e, "serializing");
                        ret = AnalysisResult.FailedUploadingToCIS;
                        troubleshootDataBundle.MsiActionInfo = "Ret:" + ret.ToString() + ";Exc:" + e.Message + "," + e.StackTrace;
                    }
                }
                
                CommandLineHandler.DisplayFooter();
                Environment.Exit((int)ret);
            }
            Environment.ExitCode = (int)ret;
        }

        #region Util Methods
        /// <summary>
        /// Shows usage - Obsolete
        /// </summary>
        public static void PrintUsage()
        {
            Console.WriteLine("The tool analyzes MSI Log files and provides specific details for the failure");
            Console.WriteLine("");
            Console.WriteLine("USAGE:");
            Console.WriteLine("MSILogAnalyzer.exe <MSI Log File Path>");
            Console.WriteLine("     -- Analyzes the given MSI Log File Path for any failures");
            Console.WriteLine("MSILogAnalyzer.exe <Folder Path>");
            Console.WriteLine("     -- Obrotro Only option.This option analyzes Obrotro Xendesktop Installation log.The tool specifically looks for file with the name  \"XenDesktop Installation.log\"");
            Console.WriteLine("MSILogAnalyzer.exe ");
            Console.WriteLine("     -- Obrotro Only option. With no arguments the tool searches the temp folder for XenApp/XenDesktop deployment for analysis");
            Console.WriteLine("");
            Console.WriteLine("Provide any feedback using https://feedback.example/webforms/msilog");
            // Ends the process with exit code 1, so no statement after a call to PrintUsage runs.
            Environment.Exit(1);
        }

        //Process command line. Analyzer validates only for name/folder. UI validates more.
        //So, no verbose error checking is done in this function
        /// <summary>
        /// Process commane line
        /// </summary>
        /// <param name="args"></param>
        /// <param name="MSILogFile"></param>
        public static void ProcessCommandline(string[] args, out string MSILogFile)
        {
            // xdFolder ends as the folder expected to hold the installation log; MSILogFile stays
            // empty unless a file path is given directly or Util.ProcessXDMILog sets it.
            string xdFolder = "", subdir = "";
            string tempPath = System.IO.Path.GetTempPath();
            int i = 1;
            MSILogFile = "";

            // With one argument, a directory is narrowed to the nested installer subfolder if it
            // exists, then the shorter one, else the directory itself; an existing file path is
            // returned at once.
            if (args.Length == 1)
            {
                if (Directory.Exists(args[0]))
                {
                    if (Directory.Exists(args[0] + "\\Obrotro\\XenDesktop Installer"))
                    {
                        xdFolder = args[0] + "\\Obrotro\\XenDesktop Installer";
                    }
                    else if (Directory.Exists(args[0] + "\\XenDesktop Installer"))
                    {
                        xdFolder = args[0] + "\\XenDesktop Installer";
                    }
                    else
                    {
                        xdFolder = args[0];
                    }
                }
                else
                {
                    //MSI log path is provided directly
                    if (File.Exists(args[0]))
                    {
                        MSILogFile = args[0];
                        return;
                    }
                    else
                    {
                        Console.WriteLine(Resources.Resources.InvalidInput_text);
                        // Exit code 3 when the single argument is neither an existing directory
                        // nor an existing file.
                        Environment.Exit(3);
                    }
                }
            }
            // No argument
            else if (args.Length == 0)
            {
                string[] dirs;
                // Probes the temp folder for subfolders named "1", "2", ... in order and stops at
                // the first missing number, keeping the last one found; with folders 1, 2 and 4,
                // probing stops at 3 and subdir is the path of 2.
                while (true)
                {
                    dirs = Directory.GetDirectories(tempPath, i.ToString());
                    if (dirs.Length == 0) //No dirs found OR error opening
                    {
                        break;
                    }
                    subdir = new DirectoryInfo(dirs[0]).FullName + "\\";
                    i++;
                }

                // The installer folder is searched inside that numbered folder when one was found,
                // else directly in the temp folder; the first match is used.
                if (!String.IsNullOrEmpty(subdir))
                {
                    Console.WriteLine("Checking Obrotro\\Xendesktop Installer" + subdir);
                    dirs = Directory.GetDirectories(subdir, "Obrotro\\XenDesktop Installer");
                    if (dirs.Length != 0)
                    {
                        xdFolder = new DirectoryInfo(dirs[0]).FullName;
                    }
                }
                else
                {
                    Console.WriteLine("Checking Obrotro\\Xendesktop Installer" + tempPath);
                    dirs = Directory.GetDirectories(tempPath, "Obrotro\\XenDesktop Installer");
                    if (dirs.Length != 0)
                    {
                        xdFolder = new DirectoryInfo(dirs[0]).FullName;
                    }
                }
            }
            else
            {
                // More than one argument prints usage, which ends the process.
                PrintUsage();
                Environment.Exit(3);
            }

            // With no arguments and no installer folder found there is nothing to analyze, so
            // usage is printed.
            if (args.Length == 0 && String.IsNullOrEmpty(xdFolder))
            {
                PrintUsage();
                Environment.Exit(0);
                return;
            }
            //If args length == 0 or args length == 1 and input is a directory.
            if ((args.Length == 0 && !String.IsNullOrEmpty(xdFolder)) || (args.Length == 1 && Directory.Exists(args[0])))
            {
                string xdInstallLogFile = xdFolder + "\\XenDesktop Installation.log";
                Console.WriteLine("Checking file exists " + xdInstallLogFile + " ...");
                // A missing installation log prints usage, which ends the process, so
                // ProcessXDMILog runs only when the file exists.
                if (!File.Exists(xdInstallLogFile))
                {
                    Console.WriteLine("XenDesktop Installation.log not found....");
                    PrintUsage();
                }
                Util.ProcessXDMILog(xdFolder, out MSILogFile);
            }
        }
        #endregion
    }
}
