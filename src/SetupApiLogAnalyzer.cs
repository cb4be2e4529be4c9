/*
 * Finds the setupapi device log for an MSI failure that names an INF. It pulls the sections about
 * that driver that were written after the failing action began, then prints the lines of their
 * failing blocks that hold warnings or errors. AnalyzeAndPrint picks the log file and stores its
 * path in setupapiFile, which FindFailingSectionMessages reads later. AnalyzeSetupApi joins that
 * search with ProcessFailingSectionMessages. Found sections go into an instance list that is never
 * cleared, so repeated calls on one object add to earlier results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Obrotro.MSILogAnalyzer
{
    public class SetupApiLogAnalyzer
    {
        /// <summary>
        /// Each entry is one log section with its lines in file order, and the list holds the
        /// newest section first.
        /// </summary>
        private readonly List<List<string>> sections;
        public string fullFileContent = "";
        public string setupapiFile = "";
        public SetupApiLogAnalyzer()
        {
            sections = new List<List<string>>();
        }
        /// <summary>
        /// Walks the log from its last line back, buffering lines until it meets a section header
        /// that names the driver. The driver name is cut at its first dot, so "abc.inf" matches
        /// headers containing "abc", and the name must contain a dot for that Substring to succeed.
        /// </summary>
        public List<List<string>> FindFailingSectionMessages(string driverName, string actionStartDateTimeStr)
        {
            // The start time is read with the invariant culture it is written in; if it fails to
            // parse it stays DateTime.MinValue, so no section counts as older.
            DateTime.TryParse(actionStartDateTimeStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime actionStartDateTime);
            List<string> blockMessages = new List<string> { };
            using (StreamReader sr = new StreamReader(setupapiFile))
            {
                foreach (string line in File.ReadLines(setupapiFile).Reverse())
                {
                    if (!line.Equals("\r\n")) 
                    {
                        // Read backwards, the exit status line is the last line of a section, so
                        // it starts a fresh buffer.
                        if (line.Contains("<<<  [Exit status:")) 
                        {
                            blockMessages.Clear();
                        }                        
                        if (line.Contains("<<<  Section end")) // Compare section end time with action start time
                        {
                            // The timestamp is taken between "Section end " and the next dot. Once
                            // a section is found that ended before the action began, no older
                            // sections are read.
                            DateTime endTime = DateTime.Parse(Util.FindToken(line, "Section end ", "."));                            
                            if (!String.IsNullOrEmpty(actionStartDateTimeStr) && DateTime.Compare(endTime, actionStartDateTime) < 0)
                            {
                                break;
                            }
                        }
                        blockMessages.Add(line);
                        if (line.Contains(">>>  [") && line.Contains(driverName.Substring(0, driverName.IndexOf(".", StringComparison.OrdinalIgnoreCase))))
                        {
                            // The buffer was filled newest-first, so reversing it restores file
                            // order before a copy is stored.
                            blockMessages.Reverse();
                            List<string> result = blockMessages.ToList();                             
                            sections.Add(result);
                        }
                    }
                }
                if (sr != null)
                {
                    sr.Close();
                }
                return sections;
            }
        }
        public void AnalyzeAndPrint(MsiErrorInfo eInfo, string[] args, string MSILogFile)
        {
            List<string> setupResult = new List<string> { };
            // Only action data that mentions an INF, in any letter case, leads to a setupapi
            // search.
            if (!string.IsNullOrEmpty(eInfo.ActionData) && eInfo.ActionData.ToUpperInvariant().Contains("INF"))
            { 
                string driverInput = Util.FindDriverName(eInfo.ActionData);
                string path = "";
                if (args.Length == 1)
                {
                    if (Directory.Exists(args[0]))
                    {
                        path = args[0];
                    }
                    else if (File.Exists(args[0]))
                    {
                        // With a single file argument, searches the folder holding the MSI log.
                        path = Path.GetDirectoryName(MSILogFile);
                    }
                }
                // With no usable argument path stays empty and the system log is tried; the search
                // is recursive and takes the first match found.
                string[] setupFiles = string.IsNullOrEmpty(path) ? new string[0] : Directory.GetFiles(path, "setupapi.dev.*", SearchOption.AllDirectories);
                string foundSetupApiFile = "";
                if (setupFiles.Length > 0)
                {
                    // When several files match, the first one returned by the recursive directory
                    // search is used.
                    foundSetupApiFile = setupFiles[0];
                    Console.WriteLine("Found setup api log " + foundSetupApiFile);
                    setupapiFile = foundSetupApiFile;
                }
                else
                {
                    // Falls back to the standard Windows device installation log when the argument
                    // path yields no match.
                    foundSetupApiFile = @"C:\Windows\Inf\setupapi.dev.log";
                    Console.WriteLine("Analyzing setup api log " + foundSetupApiFile);
                    setupapiFile = foundSetupApiFile;
                }
                if (File.Exists(setupapiFile))
                {
                    // The start time is written with the invariant culture so that
                    // FindFailingSectionMessages can parse it back the same way.
                    setupResult = AnalyzeSetupApi(driverInput, eInfo.ActionStartTime.ToString(CultureInfo.InvariantCulture));
                    if (setupResult != null && setupResult.Count > 0)
                    {
                        Util.PrintSetupApiLogAnalysis(setupResult);
                        return;
                    }
                    else 
                    {
                        Console.WriteLine();
                        Util.PrintInfo("Log Analyzer could not identify the issue in setupapi log file. Kindly check manually.", "", System.ConsoleColor.Red, System.ConsoleColor.Yellow);
                        return;
                    }
                }
                Util.PrintInfo("Couldn't found setupapi.dev.log file.Exiting...", "", ConsoleColor.Red, ConsoleColor.Black);
            }
        }
        /// <summary>
        /// Returns the flagged lines of each matching section, newest section first, or null when
        /// no section matched.
        /// </summary>
        public List<string> AnalyzeSetupApi(string driverInput, string actionStartTime)
        {
            List<List<string>> failingSections = FindFailingSectionMessages(driverInput, actionStartTime);
            if (failingSections != null && failingSections.Count > 0)
            {
                List<string> processedResult = new List<string> { };
                foreach (List<string> failure in failingSections)
                {
                    processedResult.AddRange(ProcessFailingSectionMessages(failure));
                }
                return processedResult;
            }
            return null;
        }
        /// <summary>
        /// Reverses the section in place so its lines run newest-first, which means a block's exit
        /// line "{name ... exit(code)}" is met before its opening "{name}" line. Open blocks are
        /// tracked on a stack, and each line goes only to the innermost one. A block that closes
        /// with exit code zero is dropped. Of the blocks that remain, those holding a line with "!
        /// " or "!!!" are returned, and the final reversal puts their lines back in log order.
        /// </summary>
        public List<string> ProcessFailingSectionMessages(List<string> failedMessages)
        {
            List<string> resultStr = new List<string> { };
            failedMessages.Reverse();
            string blockName = "";
            Stack<string> lifoStack = new Stack<string>();
            Dictionary<string, SetupApiBlock> blocksList = new Dictionary<string, SetupApiBlock>();
            string curBlockName = "";
            foreach (string line in failedMessages)
            {
                SetupApiBlock curBlock = new SetupApiBlock();                 
                if (line.Contains("{") && line.Contains("}") && line.ToUpperInvariant().Contains(" EXIT") && !line.Contains("{Restarting Devices exit}")) // it is start of a block. //Workaround for devices block as it wont contain block name after "["
                {
                    blockName = "";
                    int execIdx = 0;
                    // The name runs from "{" to the first dash after it, so "{Driver Setup -
                    // exit(0x0)}" gives "Driver Setup". Without a dash it runs to a colon lying
                    // before EXIT, or else to EXIT itself.
                    if (line.Contains("-"))
                    {
                        blockName = line.Substring(line.IndexOf("{", StringComparison.OrdinalIgnoreCase) + 1, line.IndexOf("-", line.IndexOf("{", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase) - line.IndexOf("{", StringComparison.OrdinalIgnoreCase) - 1).Trim();
                    }
                    else if (line.Contains(":"))
                    {
                        execIdx = line.ToUpperInvariant().IndexOf("EXIT", line.IndexOf("{", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase);
                        int colon = line.IndexOf(":", line.IndexOf("{", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase);
                        if (colon >= 0 && colon < execIdx)
                        {
                            blockName = line.Substring(line.IndexOf("{", StringComparison.OrdinalIgnoreCase) + 1, colon - line.IndexOf("{", StringComparison.OrdinalIgnoreCase) - 1).Trim();
                        }
                        else 
                        {
                            blockName = line.Substring(line.IndexOf("{", StringComparison.OrdinalIgnoreCase) + 1, line.ToUpperInvariant().IndexOf("EXIT", StringComparison.OrdinalIgnoreCase) - line.IndexOf("{", StringComparison.OrdinalIgnoreCase) - 1).Trim();
                        }
                    }
                    else
                    {
                        blockName = line.Substring(line.IndexOf("{", StringComparison.OrdinalIgnoreCase) + 1, line.ToUpperInvariant().IndexOf("EXIT", StringComparison.OrdinalIgnoreCase) - line.IndexOf("{", StringComparison.OrdinalIgnoreCase) - 1).Trim();
                    }
                    lifoStack.Push(blockName);
                    curBlock.blockName = blockName;
                    curBlock.blockMessages.Add(line);
                    curBlock.exitCode = Util.FindExitCode(line);
                    // A repeated name replaces the earlier entry, so only the most recently read
                    // block of that name is kept.
                    if (blocksList.ContainsKey(blockName))
                    { blocksList.Remove(blockName); }
                    blocksList.Add(blockName,curBlock);
                }
                else 
                {
                    if (lifoStack.Count > 0) { curBlockName = lifoStack.Peek(); }
                    // Lines are filed only while blockName is the innermost open block. Between
                    // blocks, when blockName is empty, lines are skipped.
                    if (!String.IsNullOrEmpty(blockName) && blockName.Equals(curBlockName))
                    {                     
                        blocksList[curBlockName].blockMessages.Add(line);
                        if (line.Contains("!  ") || line.Contains("!!!"))
                        {
                            blocksList[curBlockName].warningOrErrorFound = true;
                        }
                    }
                    // end of the block. Remove successful block from the list
                    if (!string.IsNullOrEmpty(blockName) && line.Contains(blockName) && line.Contains("{") && line.Contains("}") && !line.ToUpperInvariant().Contains("EXIT"))
                    {
                        // The opening line has no EXIT, so the branch above has already added it
                        // to the block before the block is popped.
                        blockName = lifoStack.Pop();
                        // The exit code is read as hexadecimal, so any hex text equal to zero
                        // counts as success. A failing block stays in the list even after it
                        // closes.
                        if (Convert.ToInt32(blocksList[blockName].exitCode, 16) == 0) { blocksList.Remove(blockName); }
                        if (lifoStack.Count > 0) { blockName = lifoStack.Peek(); } else { blockName = ""; }
                    }
                }
            }
            // Blocks still open when the section runs out are also checked here.
            foreach (KeyValuePair<string, SetupApiBlock> blockInfo in blocksList)
            {
                SetupApiBlock curBlock = blockInfo.Value; 
                if (curBlock.warningOrErrorFound)
                {
                    resultStr.AddRange(curBlock.blockMessages);
                }
            }
            resultStr.Reverse();
            return resultStr;
        }
    }
}
