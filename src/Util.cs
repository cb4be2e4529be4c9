/*
 * Pulls names, codes and paths out of installer log lines using string searches and regular
 * expressions, and reports the results either in color on the console or as UTF-16 text written to
 * a FileStream. ProcessXDMILog reads a meta-installer log from the end backwards. It calls
 * FindBinaryName and FindMSILogFileName to identify the failing package and its MSI log, and hands
 * that log's path back through its out parameter. IdentifyActionObjectCategory sorts the object a
 * failing action touched into registry key, file, stack trace or service, and returns it through
 * ref parameters. PrintMSILogAnalysisInfo and PrintAnalysisToFile render the same MsiInfo and
 * MsiErrorInfo fields to the two outputs.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using Obrotro.MSILogAnalyzer.Resources;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Text;
using System.Linq;

namespace Obrotro.MSILogAnalyzer
{
    public static class Util
    {
        #region class methods
        /// <summary>
        /// Writes caption and text as a single line in the given colors, then puts back the colors
        /// that were active before, so later console output keeps its own colors.
        /// </summary>
        public static void PrintInfo(string InitialCaption, string CaptionText, ConsoleColor foreground, ConsoleColor background)
        {
            ConsoleColor savedBackground = Console.BackgroundColor;
            ConsoleColor savedForeground = Console.ForegroundColor;
            Console.BackgroundColor = background;
            Console.ForegroundColor = foreground;
            Console.WriteLine(InitialCaption + CaptionText);
            Console.BackgroundColor = savedBackground;
            Console.ForegroundColor = savedForeground;
        }

        public static string GetAssemblyVersion(Assembly assembly)
        {
            string info_version = string.Empty;
            if (assembly != null)
            {
                AssemblyName assemblyName = assembly.GetName();
                if (assemblyName!=null)
                    info_version = string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", assemblyName.Version.Major, assemblyName.Version.Minor, assemblyName.Version.Build, assemblyName.Version.Revision);
            }

            return info_version;
        }

        #region analysis methods
        
        /// <summary>
        /// Returns the text between the first startSeparator and the first endSeparator after it,
        /// using culture-sensitive search. Example: ("op {Install} done", "{", "}") gives
        /// "Install". If endSeparator is null or is not found after the start, everything after
        /// startSeparator is returned, so "op {Install" gives "Install". Returns null when
        /// startSeparator does not occur. A null sourceInput throws.
        /// </summary>
        public static string FindToken(string sourceInput,string startSeparator,string endSeparator)
        {
            if(!(sourceInput.IndexOf(startSeparator, StringComparison.CurrentCulture) == (-1)))
            {
                if (endSeparator != null)
                {
                    int index = sourceInput.IndexOf(endSeparator, sourceInput.IndexOf(startSeparator, StringComparison.CurrentCulture) + startSeparator.Length, StringComparison.CurrentCulture);
                    if(index!=-1)
                    return sourceInput.Substring(sourceInput.IndexOf(startSeparator, StringComparison.CurrentCulture) + startSeparator.Length, index - sourceInput.IndexOf(startSeparator, StringComparison.CurrentCulture) - startSeparator.Length);
                    return sourceInput.Substring(sourceInput.IndexOf(startSeparator, StringComparison.CurrentCulture) + startSeparator.Length);
                }
                return sourceInput.Substring(sourceInput.IndexOf(startSeparator, StringComparison.CurrentCulture) + startSeparator.Length);
            }
            return null;
        }
        
        public static string FindErrorCode(string input)
        {
            // Either a 0x hex literal of up to eight digits, or one to eight decimal digits
            // preceded by a space and not followed by 'x'. Example: "failed with error 1603."
            // gives "1603". A longer digit run is cut to its first eight digits.
            MatchCollection matchCollection = Regex.Matches(input,@"0[xX][0-9a-fA-F]{1,8}|(?<= )\d{1,8}(?!x)");   
            foreach (Match match in matchCollection)
            {
               // Returns on the first pass, so only the leftmost match counts; "Unknown" means no
               // match.
               return match.Value;
            }
            return "Unknown";
        }   


        public static bool IsObrotroInstaller(string input)
        {
                // Ordinal, case-sensitive substring test for the fixed word.
                if (input.Contains("Obrotro"))
                return true;
                return false;
        }

        public static string FindBinaryName(string input)
        {
            // Matches a run of characters with no backslash or apostrophe, ending in a dot and one
            // of the listed casings of exe or msi. The run reaches back to the previous backslash,
            // apostrophe or line start, so spaces are kept. "C:\dir\setup.msi" gives "setup.msi",
            // while "install Foo.msi" gives the whole "install Foo.msi". Nothing requires the
            // extension to end the word, so "a.msix" gives "a.msi".
            string pattern = @"[^\\']*(\.)(exe|msi|Msi|EXE|Exe)";
            MatchCollection matchCollection =Regex.Matches(input,pattern);
            foreach (Match match in matchCollection)
            {
                return match.Value;
            }
            return "UnknownBinary";
        }

        public static string FindDriverName(string input)
        {
            // Same rule as FindBinaryName, for inf or INF extensions. Returns null rather than a
            // placeholder when nothing matches.
            string pattern = @"[^\\']*(\.)(inf|INF)";
            MatchCollection matchCollection = Regex.Matches(input, pattern);
            foreach (Match match in matchCollection)
            {
                return match.Value;
            }
            return null;
        }

        public static string FindMSILogFileName(string MIFailingBinary, string input)
        {
            // Word characters directly after a backslash, then any single character (the dot is
            // unescaped), then "txt". "C:\Temp\MSI_Foo.txt" gives "MSI_Foo.txt", because the
            // "Temp" segment is not followed by txt.
            string pattern = @"(?<=\\)(\w{1,})(.txt)";
            MatchCollection matchCollection = Regex.Matches(input,pattern);
            foreach (Match match in matchCollection)
            {
                return match.Value;
            }
            return null;
        }

        public static string FindComponentOwner(string MSIName)
        {
            // The name must contain .MSI or .EXE; with neither, LastIndexOf returns -1 and
            // Substring throws. Example: "foo_x64.msi" becomes "FOO_X64" here, and then the key
            // "FOO" below.
            MSIName = MSIName.ToUpperInvariant();
            string MSINameNoExtension;
            if (MSIName.ToUpperInvariant().Contains(".MSI"))
                MSINameNoExtension = MSIName.Substring(0, MSIName.ToUpperInvariant().LastIndexOf(".MSI",StringComparison.OrdinalIgnoreCase));
            else
                MSINameNoExtension = MSIName.Substring(0, MSIName.ToUpperInvariant().LastIndexOf(".EXE", StringComparison.OrdinalIgnoreCase));

            string key = MSINameNoExtension;
            // Only the part after the last underscore is dropped, so "A_B_C" keys as "A_B".
            if (MSINameNoExtension.Contains("_"))
                key = MSINameNoExtension.Substring(0,MSINameNoExtension.LastIndexOf("_",StringComparison.OrdinalIgnoreCase));
            // The lookup runs only when ConfigurationManagerHelper.Exists() is true; otherwise, or
            // when the key is missing or empty, the fixed unknown-owner text is returned.
            if (ConfigurationManagerHelper.Exists())
            {
                char[] delim ={ ':' };
                string deptName = ConfigurationManager.AppSettings.Get(key);
                if (deptName != null)
                {
                    if (!(String.IsNullOrEmpty(deptName)))
                    {
                        // The setting is read as "x:owner" and the second colon-separated field is
                        // returned; "Team:Owner" gives "Owner". A value without a colon throws on
                        // index 1.
                        return ConfigurationManager.AppSettings[key].Split(delim)[1];
                    }
                }
            }
            return "Unknown Msi Owner";
        }

        public static void IdentifyActionObjectCategory(string sourceInput, string errorCode, string actionName , ref ObjectCategory category, ref string actionObj)
        {
            // A registry root name followed by segments that stop at a space, quote, apostrophe,
            // comma or other listed punctuation. A registry match wins for any error code and
            // returns at once. Example: "HKLM\Software\Foo." gives "HKLM\Software\Foo" after the
            // dots are trimmed from both ends.
            string pattern = @"(HKLM|HKEY_|HKCU|HKCR|HKU|HKCC)([^\/\:\*\?\<\>\""\| \""',]+(\\){0,1})+";
            MatchCollection matchCollection = Regex.Matches(sourceInput,pattern);
            if (matchCollection.Count >= 1)
            {
                category = ObjectCategory.Registry;
                actionObj = matchCollection[0].Value;
                char[] charsToTrim = { '.' };
                actionObj = actionObj.Trim(charsToTrim);
                return;
            }
            // The string error code selects the extraction. In every branch, category and
            // actionObj keep the caller's values unless a pattern matches.
            switch (errorCode)
            {
                case "26402": // cannot read key because it does not exist
                    {
                        // cannot read key because it does not exist
                        if (sourceInput.Contains(errorCode))
                        {
                            // Takes the alphanumeric word after whitespace that follows the fixed
                            // numeric literal. The category is left unchanged in this case.
                            pattern = @"(?<=-2147022651)(\s+)([a-zA-Z0-9]+)";                            
                            matchCollection = Regex.Matches(sourceInput, pattern);
                            if (matchCollection.Count >= 1)
                            {
                                actionObj = matchCollection[0].Value.Trim();
                                                                
                            }
                        }
                    }
                    break;
                case "1721":
                    {                       
                                // Takes letters, dots, quotes, spaces and underscores after
                                // "command: ", stopping at the first digit or backslash.
                                pattern = @"(?<=command: )([a-zA-Z.\"" _']+)";
                                matchCollection = Regex.Matches(sourceInput, pattern);
                                if (matchCollection.Count >= 1)
                                {
                                    category = ObjectCategory.File;
                                    actionObj = matchCollection[0].Value.Trim();                                    
                                }                      
                    }
                break;
                case "2753":
                    {
                        if (sourceInput.Contains(errorCode))
                        {
                            // Takes the file name quoted after "File '"; "File 'app.config'" gives
                            // "app.config".
                            pattern = @"(?<=File ')([a-zA-Z0-9_.]+)";                            
                            matchCollection = Regex.Matches(sourceInput, pattern);
                            if (matchCollection.Count >= 1)
                            {
                                category = ObjectCategory.File;
                                actionObj = matchCollection[0].Value.Trim();
                            }

                        }
                    }
                    break;

                default:

                    // exception string "--->"                    
                    if (sourceInput.Contains(" --->"))
                    {
                        category = ObjectCategory.StackTrace;
                        actionObj = sourceInput.Substring(sourceInput.IndexOf(" --->", StringComparison.OrdinalIgnoreCase) + " --->".Length);
                        return;
                    }


                    // A path that starts at the fixed folder name. The last segment class allows
                    // spaces, so the match can run into the words that follow.
                    pattern = @"(Obrotro\\[^\\\/\:\*\?\<\>\""\|]+(\\){0,1})+([^\\\/\:\*\?\<\>\""\|\""',]+(\\){0,1})+";
                    matchCollection = Regex.Matches(sourceInput, pattern);
                    if (matchCollection.Count >= 1)
                    {
                         category = ObjectCategory.File;
                         string temp_actionObj = matchCollection[0].Value;
                         // Cuts at the first space after the last backslash. A match ending
                         // "\Agent\agent.exe failed" becomes one ending at "agent.exe"; with no
                         // such space, the match is kept whole.
                         int index = temp_actionObj.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase);
                         int index2 = temp_actionObj.IndexOf(" ", index, StringComparison.OrdinalIgnoreCase);
                         if (index2 > 0)
                         {
                              actionObj = temp_actionObj.Substring(0, index2);
                         }
                         else
                             actionObj = temp_actionObj;
                         return;
                    }
                    // The Windows path is not reported itself; it is only used below to skip names
                    // that occur inside it.
                    string actionPath = "";
                    
                    pattern = @"(Windows\\[^\\\/\:\*\?\<\>\""\|]+(\\){0,1})+([^\\\/\:\*\?\<\>\""\| \""',]+(\\){0,1})+";
                    matchCollection = Regex.Matches(sourceInput, pattern);
                    if (matchCollection.Count >= 1)
                    {
                        actionPath = matchCollection[0].Value;
                        
                    }   


                    // Dotted names of at least three word characters, preceded by an apostrophe,
                    // pipe, backslash, double quote or space; " 'setup.log'" gives "setup.log".
                    pattern = @"(?<=['|\\|""| ])(\w){3,}((\.)+(\w)+)+";
                    matchCollection = Regex.Matches(sourceInput, pattern);
                    if (matchCollection.Count >= 1)
                    {
                        // The matches are tested in order: a .tmp name leaves the category
                        // unchanged, and a name that is part of the Windows path found above or
                        // equals the action name is skipped for the next one.
                        foreach (Match match in matchCollection)
                        {
                            // A .tmp name ends the whole method, so the service pattern below is
                            // never tried for that input.
                            string temp = match.Value;
                            if(temp.Contains(".tmp"))
                                return;
                            if (String.IsNullOrEmpty(actionPath) || !actionPath.Contains(temp))
                            {
                                if(!temp.Equals(actionName))
                                {
                                    category = ObjectCategory.File;
                                    actionObj = temp;
                                    return;
                                }
                            }
                        }
                        
                    }
                    // Reached only when no file name was accepted. It takes either word or space
                    // text between apostrophes, or a letters-only word ending in svc in one of the
                    // listed casings, so " MySvc" gives "MySvc". The category becomes Service.
                    pattern = @"(?<=')(\w|\s)+(?=')|(?<='| )([a-zA-Z]+)(svc|Svc|SVC)";
                    matchCollection = Regex.Matches(sourceInput, pattern);
                    if (matchCollection.Count >= 1)
                    {
                        {
                            category = ObjectCategory.Service;
                            actionObj = matchCollection[0].Value;
                        }
                    }
                    break;
            }
        }

        public static string ProcessPaths(string sourceInput)
        {
            // The builder starts as a copy of the input, so replacements are applied to the full
            // text while matches still come from the original.
            StringBuilder builder = new StringBuilder();
            builder.Append(sourceInput);
            // Matches a drive-letter path. The first segment may contain spaces, but the last
            // stops at a space. "copy C:\Temp\Foo\bar.dll failed" matches "C:\Temp\Foo\bar.dll",
            // which becomes "<somepath>\bar.dll".
            string pattern = @"(?:[a-zA-Z]\:(\\)[^\\\/\:\*\?\<\>\""\|]+(\\){0,1})+([^\\\/\:\*\?\<\>\""\| \""',]+(\\){0,1})+";
            MatchCollection matchCollection = Regex.Matches(sourceInput, pattern);

            foreach (Match match in matchCollection)
            {
                string replace_str = match.Value;
                string replace_with;
                // Every match is at least five characters long (drive, colon, backslash and two
                // more), so these four look-back indexes stay in range. A trailing ".tmp" gets a
                // fixed placeholder, so random temp names do not vary the output.
                if (replace_str[replace_str.Length - 4] =='.' && replace_str[replace_str.Length - 3] == 't' && replace_str[replace_str.Length - 2] == 'm' && replace_str[replace_str.Length - 1] == 'p')
                    replace_with = @"<somepath>\<somefile.tmp>";                
                else
                    replace_with = "<somepath>" + replace_str.Substring(replace_str.LastIndexOf(@"\",StringComparison.OrdinalIgnoreCase));
                // StringBuilder.Replace changes every occurrence, so a path repeated in the input
                // is handled in full on its first match.
                builder.Replace(replace_str, replace_with);
            }

            return builder.ToString();

        }
        #endregion 
            
        public static void PrintMSILogAnalysisInfo(MsiInfo mInfo, MsiErrorInfo eInfo)
        {
            PrintInfo(Resources.Resources.ProductName_text, " " + mInfo.ProductName, ConsoleColor.Green, ConsoleColor.Black);
            PrintInfo(Resources.Resources.ProductMsi_text, " " + mInfo.ProductMsi, ConsoleColor.Green, ConsoleColor.Black);
            PrintInfo(Resources.Resources.ProductVersion_text, " " + mInfo.ProductVersion, ConsoleColor.Green, ConsoleColor.Black);
            PrintInfo("Manufacturer Name: ", mInfo.MsiManufacturerName, ConsoleColor.Green, ConsoleColor.Black);

            PrintInfo("Install Type: " ," " + eInfo.TheInstallType.ToString(), ConsoleColor.Green, ConsoleColor.Black);
            PrintInfo(Resources.Resources.MSIReturnCode_text, " " + mInfo.MainEngineReturnCode, ConsoleColor.Green, ConsoleColor.Black);

            // Error details print only when ErrorCode is not the string "0"; empty Operation and
            // ActionData lines are omitted.
            if (eInfo.ErrorCode != "0")
            {
                PrintInfo(Resources.Resources.IssueDetails_text, "", ConsoleColor.Red, ConsoleColor.Yellow);
                foreach(var info in eInfo.MsisMessages)
                {
                    PrintInfo(info, "", ConsoleColor.Red, ConsoleColor.Black);
                }
                foreach (var info in eInfo.UnknownMessages)
                {
                    PrintInfo(info, "", ConsoleColor.Red, ConsoleColor.Black);
                }
                PrintInfo(Resources.Resources.FailureErrorCode_text, " " + eInfo.ErrorCode, ConsoleColor.Red, ConsoleColor.Yellow);
                PrintInfo(Resources.Resources.FailingAction_text, " " + eInfo.Action, ConsoleColor.Red, ConsoleColor.Yellow);
                PrintInfo("Action Time: ", " " + eInfo.ActionStartTime.ToString(CultureInfo.InvariantCulture), ConsoleColor.Red, ConsoleColor.Yellow);

                if (!String.IsNullOrEmpty(eInfo.Operation))
                    PrintInfo(Resources.Resources.Operation_text, " " + eInfo.Operation, ConsoleColor.Red, ConsoleColor.Yellow);
                if (!String.IsNullOrEmpty(eInfo.ActionData))
                    PrintInfo(Resources.Resources.Data_text, " " + eInfo.ActionData, ConsoleColor.Red, ConsoleColor.Yellow);
                PrintInfo("ObjectCategory:", " " + eInfo.ActionObjectCategory.ToString(), ConsoleColor.Red, ConsoleColor.Yellow);
                PrintInfo("ObjectInfo:", " " + eInfo.ActionObjectInfo, ConsoleColor.Red, ConsoleColor.Yellow);
                
            }
            else
                PrintInfo(Resources.Resources.NoErrors_text, "", ConsoleColor.Green, ConsoleColor.Yellow);
        }

        public static void PrintBytes(FileStream mFile, string inputStr)
        {
            // Each call writes one line at the stream's current position; the caller owns opening,
            // positioning and closing the stream.
            inputStr += Environment.NewLine;
            // Encoding.Unicode is UTF-16 little-endian, and GetBytes emits no byte order mark, so
            // the bytes are plain line text.
            byte[] theData = Encoding.Unicode.GetBytes(inputStr);
            int NumOfBytes = Encoding.Unicode.GetByteCount(inputStr);
            mFile.Write(theData, 0, NumOfBytes);
        }
        public static void PrintAnalysisToFile(FileStream mFile, MsiInfo mInfo, MsiErrorInfo eInfo)
        {
            PrintBytes(mFile, Resources.Resources.ProductName_text + " " + mInfo.ProductName);
            PrintBytes(mFile, Resources.Resources.ProductMsi_text + " " + mInfo.ProductMsi);
            PrintBytes(mFile, Resources.Resources.ProductVersion_text + " " + mInfo.ProductVersion);
            PrintBytes(mFile, "Manufacturer Name: " + mInfo.MsiManufacturerName);
            PrintBytes(mFile, "Install Type:  " + eInfo.TheInstallType.ToString());
            PrintBytes(mFile, Resources.Resources.MSIReturnCode_text + " " + mInfo.MainEngineReturnCode);

            if (eInfo.ErrorCode != "0")
            {
                PrintBytes(mFile, Resources.Resources.IssueDetails_text ?? "");
                
                foreach (var info in eInfo.MsisMessages)
                {
                    PrintBytes(mFile, info ?? "");
                }

                foreach (var info in eInfo.UnknownMessages)
                {
                    PrintBytes(mFile, info ?? "");
                }
                PrintBytes(mFile, Resources.Resources.FailureErrorCode_text + " " + eInfo.ErrorCode);
                PrintBytes(mFile, Resources.Resources.FailingAction_text + " " + eInfo.Action);
                PrintBytes(mFile, "Action Time:  " + eInfo.ActionStartTime.ToString(CultureInfo.InvariantCulture));
                if (!String.IsNullOrEmpty(eInfo.Operation))
                    PrintBytes(mFile, Resources.Resources.Operation_text + " " + eInfo.Operation);
                if (!String.IsNullOrEmpty(eInfo.ActionData))
                    PrintBytes(mFile, Resources.Resources.Data_text + " " + eInfo.ActionData);
                PrintBytes(mFile, "ObjectCategory: " + eInfo.ActionObjectCategory.ToString());
                PrintBytes(mFile, "ObjectInfo: " + eInfo.ActionObjectInfo);
                // Unlike the console version, the file also gets resolution and KB lines from
                // MsiLogAnalyzer.TroubleshootInfoInstance, each only when the instance exists and
                // the value is non-empty.
                if ((MsiLogAnalyzer.TroubleshootInfoInstance != null) && !string.IsNullOrEmpty(MsiLogAnalyzer.TroubleshootInfoInstance.Resolution))
                    PrintBytes(mFile, "Resolution: " + MsiLogAnalyzer.TroubleshootInfoInstance.Resolution);
                if ((MsiLogAnalyzer.TroubleshootInfoInstance != null) && !string.IsNullOrEmpty(MsiLogAnalyzer.TroubleshootInfoInstance.KBArticle))
                    PrintBytes(mFile,"CTX KB Article: "+ MsiLogAnalyzer.TroubleshootInfoInstance.KBArticle);
            }
            else
                PrintBytes(mFile, Resources.Resources.NoErrors_text);
        }

        public static void PrintSetupApiLogAnalysis(List<string> setupApiMessages)
        {   
            Console.WriteLine(Environment.NewLine);
            // A null or empty list prints no heading, but the two summary lines below still print
            // with empty values.
            if (setupApiMessages!=null && setupApiMessages.Count > 0)
                PrintInfo("Driver/Device Failure Info: ", "", ConsoleColor.Yellow, ConsoleColor.Blue);
            string op_name = "";
            string exit_code = "";
            foreach (var info in setupApiMessages ?? new List<string>())
            {
                Console.WriteLine("");
                // Only the first line with both braces and no "EXIT" (any case) supplies the
                // operation, through FindToken; for example "{Install DEVICE}" gives "Install
                // DEVICE". Later brace lines fall through to the tests below.
                if (String.IsNullOrEmpty(op_name) && (info.Contains("{") && info.Contains("}") && !(info.ToUpperInvariant().Contains("EXIT"))))
                {   
                    op_name = FindToken(info,"{","}");
                    PrintInfo(info, "", ConsoleColor.Yellow, ConsoleColor.Black);
                    
                }                
                else if (String.IsNullOrEmpty(exit_code) && (info.Contains("! ") || info.Contains("!!!")))
                {
                    // Only the first line with "! " or "!!!" supplies the exit code, taken by
                    // FindErrorCode and shown in red.
                    exit_code = FindErrorCode(info);
                    PrintInfo(info, "", ConsoleColor.Red, ConsoleColor.Black);
                }
                else
                {                 
                    PrintInfo(info, "", ConsoleColor.Yellow, ConsoleColor.Black);
                }
            }
            Console.WriteLine("");
            PrintInfo("Failing Device Operation: ", op_name, ConsoleColor.Red, ConsoleColor.Blue);
            Console.WriteLine("");
            PrintInfo("Failing Device Exit Code: ", exit_code, ConsoleColor.Red, ConsoleColor.Blue);
        }

        public static string FindExitCode(string input)
        {
            // The empty lookbehind allows digits anywhere, even inside words, and the leftmost
            // match wins: "step 2 returned 0x5" gives "2".
            MatchCollection matchCollection = Regex.Matches(input,@"0[xX][0-9a-fA-F]{1,8}|(?<=)\d{1,8}(?!x)");
    
            foreach (Match match in matchCollection)
            {
                return match.Value;
            }
            return "Unknown";
        }

        public static string FindProductMsi(string input)
        {
            // Word characters after a backslash, any one character, then a lowercase "msi";
            // "C:\pkg\Foo.msi" gives "Foo.msi".
            MatchCollection matchCollection = Regex.Matches(input,@"(?<=\\)\w{1,}.msi");
            foreach (Match match in matchCollection)
            {
                return match.Value;
            }
            return "Unknown";
        }

        /// <summary>
        /// Identifies and Return the last entry of error in the XD MI log 
        /// </summary>
        /// <param name="MILogDirectory">Directory that contains the Installation Logs.</param>
        /// <param name="MSILogFile">This holds the MSI file name </param>
        public static void ProcessXDMILog(string MILogDirectory,out string MSILogFile)
        {
            string failingBinary = "";
            // The log name is fixed within the given directory; File.ReadLines throws if the file
            // is missing.
            string MIlogFileName = Path.Combine(MILogDirectory, "XenDesktop Installation.log");
            MSILogFile = "";
            PrintInfo("Processing file " + MIlogFileName + " ...", "", ConsoleColor.Green, ConsoleColor.Black);
            List<string> linesSeen = new List<string>();
            // FoundErrorInstalling is set by an $ERR$ line or the exception block below.
            // installFailure only records that an InstallationManager result line has been seen.
            // foundMetaInstallerError is set by an $EXC$ line.
            bool FoundErrorInstalling = false;
            bool foundMetaInstallerError = false;
            bool installFailure = false;
                        
            // The log is walked from the last line backwards, so every "first match" below means
            // the entry nearest the end of the file; linesSeen collects the lines seen, newest
            // first, until one of the breaks fires.
            foreach (var line in File.ReadLines(MIlogFileName).Reverse())
            {
                linesSeen.Add(line);   
                // Checked before the early exits, so once an error is known, the next PROC line
                // ends the walk instead of triggering the incomplete-install message.
                if(FoundErrorInstalling && line.Contains(" PROC "))
                {
                    break;
                }
                // A restart request near the end counts as success; the method returns without
                // printing the collected lines, and MSILogFile stays empty.
                if(line.Contains("To complete the process, restart the machine."))
                {
                    PrintInfo("No errors detected. Dont forget to restart the machine if you havent.", "", ConsoleColor.Black, ConsoleColor.Yellow);
                    return;
                }
                else if (line.Contains(" PROC ") && !line.Contains("PROC  : XenDesktopSetup:InstallComponent: Exit") && !line.Contains("XenDesktopSetup:CoreUtilities.RemoveDirectoryRecursiveDelayed") && !FoundErrorInstalling)
                {
                    // A PROC line other than the two excluded ones, reached before any $ERR$ line,
                    // is reported as an unfinished install, and the method returns.
                    PrintInfo("Installation probably did not complete. Look for any dialogs from the installer and installer logs under %TEMP%\\Obrotro", "", ConsoleColor.Red, ConsoleColor.Yellow);
                    return;
                }
                else if(installFailure && !FoundErrorInstalling && line.Contains(" PROC ") && !line.Contains("PROC  : XenDesktopSetup:InstallComponent: Exit"))
                {
                    // The branch above already takes every such PROC line that lacks the delayed
                    // directory-removal text, so this one is reached only for that line, once a
                    // non-Success result was seen.
                    PrintInfo("No Errors Detected", "", ConsoleColor.Black, ConsoleColor.Yellow);
                    return;
                }

                if (line.Contains("InstallationManager returned "))
                {
                    // A result line containing "Success" returns at once; any other result line
                    // just sets the flag.
                    installFailure = true;
                    if (line.Contains("Success") )
                    {
                        PrintInfo("No Errors Detected", "", ConsoleColor.Black, ConsoleColor.Yellow);
                        return;
                    }
                }

                if (line.Contains("$ERR$"))
                {
                    // Because the walk runs backwards, a matching line further up in the file
                    // overwrites failingBinary found nearer the end. Both branches use
                    // FindBinaryName, which covers any-case .msi and lowercase .exe.
                    FoundErrorInstalling = true;
                    if (line.Contains("Recording installation failure") || line.Contains("About to install MSI File") || line.Contains("InstallComponent: Failed to install component"))
                    {
                        if (line.ToUpperInvariant().Contains(".MSI"))
                        {
                            failingBinary = FindBinaryName(line);
                        }
                        else if (line.Contains(".exe"))
                        {
                            failingBinary = FindBinaryName(line);
                        }
                    }
                }

                if (line.Contains("$EXC$"))
                    foundMetaInstallerError = true;
                // The flag is set on the $EXC$ line itself, so that line does not break. The walk
                // ends at the first older line without $EXC$, which keeps the whole run of
                // consecutive exception lines.
                if (foundMetaInstallerError)
                {
                    if (!line.Contains("$EXC$"))
                    {
                        PrintInfo("Exception occurred in Metainstaller", "", ConsoleColor.Yellow, ConsoleColor.Red);
                        FoundErrorInstalling = true;
                        break;
                    }
                }

                // Once the failing binary is an MSI, its process-start line names the log;
                // FindMSILogFileName takes the first backslash-prefixed name ending in txt.
                if(!string.IsNullOrEmpty(failingBinary) && failingBinary.ToUpperInvariant().Contains(".MSI") && line.Contains("Starting synchronous process "))
                {
                    MSILogFile = FindMSILogFileName(failingBinary, line);
                    break;
                }
                // Otherwise, after an error, the process-start line supplies the binary name, and
                // the walk stops here whatever the line contains.
                if (FoundErrorInstalling && line.Contains("Starting synchronous process "))
                {
                    if (line.ToUpperInvariant().Contains(".MSI"))
                    {
                        failingBinary = FindBinaryName(line);
                        break;
                    }
                    else if (line.ToUpperInvariant().Contains(".EXE"))
                    {
                        failingBinary = FindBinaryName(line);
                        break;
                    }
                    break;
                }

                // The start-of-log marker bounds the walk, so lines from earlier runs in the same
                // file are never read.
                if (line.Contains("Start of new log"))
                {
                    break;
                }
            }
            // Restores file order, so the collected lines print oldest first.
            linesSeen.Reverse();
            foreach(var info in linesSeen)
            {
                PrintInfo(info, "", ConsoleColor.Red, ConsoleColor.Black);
            }
            if (!string.IsNullOrEmpty(failingBinary))
            {
                PrintInfo("Failing Binary: ", failingBinary, ConsoleColor.Red, ConsoleColor.Yellow);
            }
            
            
            if (string.IsNullOrEmpty(MSILogFile) && FoundErrorInstalling && !foundMetaInstallerError)
            {
                // These outcome branches cover every empty-MSILogFile case, so the final else runs
                // only when a log name was found.
                if ((failingBinary!=null) && failingBinary.ToUpperInvariant().Contains("CITRIXSTOREFRONT"))
                {                    
                    // The folder is built from the system drive root: a system directory of
                    // "C:\Windows\system32" gives root "C:\" and a folder under
                    // "C:\Windows\Temp\".
                    string windir = Environment.SystemDirectory;
                    string windrive = Path.GetPathRoot(windir);
                    string storefrontDir = windrive + @"Windows\Temp\Storefront\";
                    string[] files = Directory.Exists(storefrontDir) ? Directory.GetFiles(storefrontDir, "ObrotroMsi-Citrixstorefront*") : new string[0];
                    if(files.Length == 0)
                        PrintInfo("\nCheck logs under %TEMP% directory", "", ConsoleColor.Red, ConsoleColor.Yellow);
                    else
                    {
                        // The first file returned by GetFiles is taken, and MSILogFile becomes its
                        // full path.
                        FileInfo info = new FileInfo(files[0]);
                        MSILogFile = info.FullName;
                        PrintInfo("\nChecking Storefront Log file " + MSILogFile, "", ConsoleColor.Red, ConsoleColor.Yellow);
                    }
                }
                else
                    PrintInfo("\nCheck logs under %TEMP% directory", "", ConsoleColor.Red, ConsoleColor.Yellow);
            }
            else if (string.IsNullOrEmpty(MSILogFile) && !FoundErrorInstalling)
            {
                // No log name and no error line means no errors were found.
                PrintInfo("No Errors Detected", "", ConsoleColor.Black, ConsoleColor.Yellow);
            }
            else if (string.IsNullOrEmpty(MSILogFile) && foundMetaInstallerError)
            {
                // When the exception came from the meta-installer, the user is pointed to the temp
                // folder instead of an MSI log.
                PrintInfo("\nCheck logs under %TEMP%\\Obrotro directory", "", ConsoleColor.Red, ConsoleColor.Yellow);
            }
            else
            {
                if (!string.IsNullOrEmpty(MSILogFile))
                    PrintInfo("Failing MSI Log file: ", MSILogFile, ConsoleColor.Red, ConsoleColor.Yellow);
                // Tries the log directory first, then its "MSI Log Files" subfolder; on success,
                // MSILogFile becomes the combined full path.
                if (File.Exists(Path.Combine(MILogDirectory, MSILogFile)))
                {
                    MSILogFile = Path.Combine(MILogDirectory, MSILogFile);
                    return;
                }
                else if (Directory.Exists(Path.Combine(MILogDirectory, "MSI Log Files")) && File.Exists(Path.Combine(MILogDirectory, "MSI Log Files", MSILogFile)))
                {
                    MSILogFile = Path.Combine(MILogDirectory, "MSI Log Files", MSILogFile);
                    return ;
                }
                // If neither location has the file, MSILogFile keeps the bare name found in the
                // log.
                PrintInfo("MSI log file " + MSILogFile + " not found. Exiting...", "", ConsoleColor.Red, ConsoleColor.Yellow);                
                
            }
            
        }
        #endregion
    }
}
