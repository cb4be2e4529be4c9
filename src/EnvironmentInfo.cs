namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Facts about the machine that go into the uploaded record.
    /// </summary>
    public static class EnvironmentInfo
    {
        /// <summary>
        /// 1 for a 32-bit and 2 for a 64-bit operating system; 0 until an analysis sets it.
        /// </summary>
        public static int OSBit { get; set; }

        public static string OSVersion
        {
            get { return CommonUtils.GetOSVersion(); }
        }
    }
}
