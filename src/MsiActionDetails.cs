/*
 * Holds one installer action's name, target, type, data and start time, as freely settable
 * properties with no checks.
 */
using System;

namespace Obrotro.MSILogAnalyzer
{
    public class MsiActionDetails
    {
        public string ActionName { get; set; }
        public string ActionTarget { get; set; }
        public string ActionType { get; set; }
        public string ActionData { get; set; }
        public DateTime ActionStartTime { get; set; }
    }
}
