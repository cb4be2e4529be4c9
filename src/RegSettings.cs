namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Settings of the tool kept under HKLM\SOFTWARE\Obrotro\MSILogAnalyzer.
    /// </summary>
    public static class RegSettings
    {
        private const string SettingsKey = @"SOFTWARE\Obrotro\MSILogAnalyzer";

        /// <summary>
        /// The DWORD SendExperienceMetrics; 0 when it is missing or not a DWORD.
        /// </summary>
        public static int GetSendExperienceMetrics()
        {
            object value = RegistryUtilities.GetRegValue(SettingsKey, "SendExperienceMetrics");
            return value is int ? (int)value : 0;
        }

        /// <summary>
        /// The string MachineId; null when it is missing.
        /// </summary>
        public static string GetMachineId()
        {
            return RegistryUtilities.GetRegValue(SettingsKey, "MachineId") as string;
        }
    }
}
