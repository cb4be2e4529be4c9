/*
 * Holds data read from setup API logs: SetupApiBlock gathers one block's name, exit code, messages
 * and a warning-or-error flag, and SetupApiErrorInfo carries an exit code, a driver name and
 * messages. Every constructor starts its message list as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Obrotro.MSILogAnalyzer
{
    class SetupApiBlock
    {
        public string blockName;
        public string exitCode;
        public List<string> blockMessages;
        public Boolean warningOrErrorFound;

        public SetupApiBlock()
        {
            blockMessages = new List<string>();
            warningOrErrorFound = false;
        }
    }

    public class SetupApiErrorInfo
    {
        public string ExitCode; /*sectionline for setupapi block*/
        public string DriverName; /*extension of the setupapi.log file*/
        public List<string> Messages; /*list of all the messages in the block*/

        public SetupApiErrorInfo(string exitCode, string driverName)
        {
            ExitCode = exitCode;
            DriverName = driverName;
            Messages = new List<string>();
        }

        public SetupApiErrorInfo()
        {
            Messages = new List<string>();
        }
    }
}
