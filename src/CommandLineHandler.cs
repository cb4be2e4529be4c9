/*
 * Turns the command-line arguments into a chosen MSI log path, a session identifier and a few
 * flags. Process must be called first. It fills the option dictionary through ParseOption, then
 * picks one source: an explicit log file, a given installer log folder, help, or a search of the
 * temp folder. For the folder sources it passes the folder holding the installation log to
 * Util.ProcessXDMILog, and the path it writes back becomes MsiLogFilePath. The public check and
 * value properties all read the dictionary ParseOption builds. Failures are reported on the
 * console with the footer and leave MsiLogFilePath null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
namespace Obrotro.MSILogAnalyzer
{
    class CommandLineHandler : ICommandLine
    {
        #region private properties

        /// <summary>
        /// Keys are lowercased option names with their leading dash. A value is null when no words
        /// followed the option, or holds several words joined by "|".
        /// </summary>
        private Dictionary<string, string> mOptions { get; set; }
        /// <summary>
        /// Set only when a log path is found; otherwise it stays null, as seen through
        /// MsiLogFilePath.
        /// </summary>
        private string MsiLogFile { get; set; }
        private string Session { get; set; }

        #endregion

        public void Process(string[] args)
        {
            //Parse command-line options 
            ParseOption(args);
            string sReferenceFolder = "";
            string msiLogFilePath = "";
            // A session id given on the command line is reused (lowercased by parsing); otherwise
            // each run gets a new GUID string. A bare -sessionid with no value yields null.
            Session = SessionGuidCheck ? GetArgValue("-sessionid") : Guid.NewGuid().ToString();

            // The branches are tested in this order, so -msilogfile wins over
            // -metainstallerlogfolder and both win over -help. Options such as -upload or -mode
            // given alone fall through to the temp-folder search.
            if (MsiLogFileCheck)
            {
                string sMsiLog = GetArgValue("-msilogfile");
                if (File.Exists(sMsiLog))
                {
                    MsiLogFile = sMsiLog;
                    // Returning here skips the folder check below, which would otherwise print a
                    // not-found message because the reference folder is still empty.
                    return;
                }
                else
                {
                    Console.WriteLine("The path " + sMsiLog + " doesnt exist . Please provide a valid path.");
                    DisplayFooter();
                    return;
                }
            }
            else if (MetainstallerLogFolderCheck)
            {
                string inputMetaInstallerLogFolder = GetArgValue("-metainstallerlogfolder");
                // Trailing backslashes are trimmed so that appending "\\Obrotro\\..." does not
                // produce a doubled separator; leading ones stay, as they start a network share path.
                // An option given with no value stays null and is reported as not found below.
                char[] trimDelimiter = { '\\' };
                inputMetaInstallerLogFolder = inputMetaInstallerLogFolder?.TrimEnd(trimDelimiter);

                // If the folder is missing, the reference folder stays empty and the not-found
                // message is printed further down.
                if (Directory.Exists(inputMetaInstallerLogFolder))
                {
                    // Tries the two-level nested installer subfolder first, then the one-level
                    // subfolder, then the given folder itself.
                    if (Directory.Exists(Path.Combine(inputMetaInstallerLogFolder, "Obrotro", "XenDesktop Installer")))
                        sReferenceFolder = Path.Combine(inputMetaInstallerLogFolder, "Obrotro", "XenDesktop Installer");
                    else if (Directory.Exists(Path.Combine(inputMetaInstallerLogFolder, "XenDesktop Installer")))
                        sReferenceFolder = Path.Combine(inputMetaInstallerLogFolder, "XenDesktop Installer");
                    else
                        sReferenceFolder = inputMetaInstallerLogFolder;
                }
            }
            else if (HelpCheck)
            {
                // Help leaves the reference folder empty; the final check skips the not-found
                // message for this case.
                DisplayHelp();
            }
            else
            {
                //fetch the latest temp folder, files in temp
                var sTempPath = Path.GetTempPath();
                var folderCount = 1;
                var tempCreatedFolderPath = string.Empty;
                // Temp subfolders named 1, 2, 3 and so on are probed in order, and the loop stops
                // at the first missing number, so the last folder of an unbroken run is kept. For
                // example, with 1, 2 and 4 present, folder 2 is used.
                while (true)
                {
                    var directories = Directory.GetDirectories(sTempPath, folderCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (directories.Length == 0) break;
                    tempCreatedFolderPath = new DirectoryInfo(directories[0]).FullName + Path.DirectorySeparatorChar;
                    folderCount++;
                }
                //metainstaller folder within creation time folder
                if (!string.IsNullOrEmpty(tempCreatedFolderPath))
                {
                    Console.WriteLine("Checking Obrotro\\Xendesktop Installer under " + tempCreatedFolderPath);
                    // Only the first matching subfolder is used; with none, the reference folder
                    // stays empty.
                    var dirs = Directory.GetDirectories(tempCreatedFolderPath, Path.Combine("Obrotro", "XenDesktop Installer"));
                    if (dirs.Length > 0)
                        sReferenceFolder = new DirectoryInfo(dirs[0]).FullName;
                }
                else
                {
                    Console.WriteLine("Checking Obrotro\\Xendesktop Installer under " + sTempPath);
                    // When no numbered folder exists, the installer subfolder is looked for
                    // directly under the temp path.
                    if (Directory.Exists(Path.Combine(sTempPath, "Obrotro", "XenDesktop Installer")))
                    {
                        var dirs = Directory.GetDirectories(sTempPath, Path.Combine("Obrotro", "XenDesktop Installer"));
                        if (dirs.Length > 0)
                            sReferenceFolder = new DirectoryInfo(dirs[0]).FullName;

                    }
                }

            }
            Console.WriteLine("Checking Xendesktop Installion.log under " + sReferenceFolder);
            // Both folder sources meet here; an empty or missing reference folder skips log
            // processing.
            if (Directory.Exists(sReferenceFolder))
            {
                var xdLogPath = Path.Combine(sReferenceFolder, "XenDesktop Installation.log");
                Console.WriteLine("Checking file exists " + xdLogPath + " ...");
                if (!File.Exists(xdLogPath))
                {
                    Console.WriteLine("XenDesktop Installation.log not found....");
                    DisplayFooter();
                    return;
                }

                // Util.ProcessXDMILog receives the folder, and the path it writes to
                // msiLogFilePath becomes MsiLogFilePath.
                Util.ProcessXDMILog(sReferenceFolder, out msiLogFilePath);
                MsiLogFile = msiLogFilePath;
        }
            else
            {
               // Help is excluded so that asking for help does not also print a not-found message.
               if (!HelpCheck && !MsiLogFileCheck)
                {
                    Console.WriteLine("XenDesktop Installation.log not found....");
                    DisplayFooter();
                    return;
                }
            }
        }


        /// <summary>
        /// Rebuilds mOptions from args, replacing any earlier contents.
        /// </summary>
        private void ParseOption(string[] args)
        {
            mOptions = new Dictionary<string, string>();

            // A single argument naming an existing folder or file is taken as the folder or
            // log-file option without a dash, and it keeps its original case. Passing just a log
            // path therefore works like -msilogfile with that path.
            if (args.Length == 1)
            {
                if (Directory.Exists(args[0]))
                {
                    mOptions.Add("-metainstallerlogfolder", args[0]);
                    return;
                }
                else if (File.Exists(args[0]))
                {
                    mOptions.Add("-msilogfile", args[0]);
                    return;
                }
            }

            for (int i = 0; i < args.Length; i++)
            {
                // Option names are lowercased, so -HELP and -help are the same key; words before
                // the first option are ignored.
                string s = args[i].ToLowerInvariant();
                if (s.StartsWith("-", StringComparison.OrdinalIgnoreCase))
                {
                    string pvalue = null;
                    // Consumes the following words up to the next dash-led one and advances i, so
                    // the outer loop resumes after them. For example, "-msilogfile a b -upload no"
                    // gives "a|b" and "no".
                    for ( ; i + 1 < args.Length; i++)
                    {
                        if (args[i + 1].StartsWith("-", StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }

                        pvalue += (pvalue == null ? "" : "|") + args[i + 1].ToLowerInvariant();
                    }

                    // A repeated option keeps only its last value; an option with no words gets
                    // null.
                    mOptions[s] = pvalue;

                }
            }

        }

        /// <summary>
        /// Returns null both for an absent option and for one given without a value.
        /// </summary>
        private string GetArgValue(string name)
        {
            if (!mOptions.ContainsKey(name))
            {
                return null;
            }

            return mOptions[name];
        }

        /// <summary>
        /// Prints usage text; each green heading is followed by ResetColor so later output keeps
        /// the default color.
        /// </summary>
        public static void DisplayHelp()
        {
            Console.WriteLine();
            Console.WriteLine("Help");
            Console.WriteLine("******");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("To analyze msi log file:");
            Console.ResetColor();
            Console.WriteLine("The following parameter argument must be supplied ->");
            Console.WriteLine("    -msilogfile");
            Console.WriteLine();
            Console.WriteLine("For example:");
            Console.WriteLine("\"CyreNia.exe\" -msilogfile <msi log file path>");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("To analyze XenApp/XenDesktop Metainstaller log file:");
            Console.ResetColor();
            Console.WriteLine("The following parameter argument must be supplied ->");
            Console.WriteLine("    -metainstallerlogfolder");
            Console.WriteLine();
            Console.WriteLine("For example:");
            Console.WriteLine("\"CyreNia.exe\" -metainstallerlogfolder <metainstaller log folder path>");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("To specify whether to upload faliure data points to Obrotro Insight Service:");
            Console.ResetColor();
            Console.WriteLine("The following parameter argument must be supplied ->");
            Console.WriteLine("    -upload [yes | no]");
            Console.WriteLine("The default setting is yes.");
            Console.WriteLine("\"CyreNia.exe\" -msilogfile <msi log file path> -upload no");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("To analyze Obrotro XenApp/Xendesktop faliure log file under temp folder ");
            Console.ResetColor();
            Console.WriteLine("For example:");
            Console.WriteLine("CyreNia.exe");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("To view help:");
            Console.ResetColor();
            Console.WriteLine("\"CyreNia.exe\" -help");
            Console.WriteLine();

        }

        /// <summary>
        /// Builds the header lines with the entry assembly version from Util.GetAssemblyVersion and
        /// passes each one to OutputWriteLine.
        /// </summary>
        public static void DisplayHeader()
        {

            OutputWriteLine("");
            OutputWriteLine("***************");
            OutputWriteLine("");
            OutputWriteLine("Obrotro MSI Log Analyzer v" + Util.GetAssemblyVersion(Assembly.GetEntryAssembly()));
            OutputWriteLine("");
            OutputWriteLine("***************");
            OutputWriteLine("");
        }
     

        /// <summary>
        /// Color is reset after the feedback line so later console output is not green.
        /// </summary>
        public static void DisplayFooter()
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Any feedback to make this tool more useful is most welcome. Kindly provide feedback using https://feedback.example/webforms/feedback");
            Console.ResetColor();
            Console.WriteLine();
        }

        private static void OutputWriteLine(string format="", params object[] args)
        {
        }

        #region public properties

        /// <summary>
        /// These checks only test key presence, so an option given with no value still counts. They
        /// need Process to have run, since mOptions is null before.
        /// </summary>
        public bool HelpCheck => mOptions.ContainsKey("-help");
        public bool MsiLogFileCheck => mOptions.ContainsKey("-msilogfile");
        public bool MetainstallerLogFolderCheck => mOptions.ContainsKey("-metainstallerlogfolder");
        public bool SessionGuidCheck => mOptions.ContainsKey("-sessionid");

        public bool ModeCheck => mOptions.ContainsKey("-mode");

        /// <summary>
        /// Upload is on by default and turns off only when -upload carries a value other than yes.
        /// For example, "-upload no" or "-upload yes no" (joined to "yes|no") turn it off, while a
        /// bare -upload or "-upload YES" (lowercased) keep it on.
        /// </summary>
        public bool UploadToCIS
        {
            get
            {
                if (!mOptions.ContainsKey("-upload"))
                {
                    return true;
                }

                return string.IsNullOrEmpty(mOptions["-upload"]) || mOptions["-upload"] == "yes";
            }
        }

        public string MsiLogFilePath => MsiLogFile;
        public string SessionGuid => Session;

        /// <summary>
        /// Returns the raw -mode text, "0" when the option is absent, or null when it was given
        /// without a value.
        /// </summary>
        public string Mode
        {
            get
            {
                return mOptions.ContainsKey("-mode") ? mOptions["-mode"] : "0";
            }
        }

        /// <summary>
        /// Unlike the header, reads the file version resource of the executing assembly's file.
        /// </summary>
        public static string AppVersion => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        #endregion
    }
}
