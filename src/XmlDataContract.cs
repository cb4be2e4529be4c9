using System;
using System.Runtime.Serialization;

namespace Obrotro.MSILogAnalyzer
{
    #region data bundle to be sent to the cloud

    /// <summary>
    /// The short DataMember names form the wire format of the uploaded record, so renaming them
    /// changes what the receiver sees.
    /// </summary>
    [DataContract]
    public class LibCoreDC
    {
        // Session Id
        [DataMember(Name = "sid")]
        public string SessionId { get; set; }

        // tool start time
        [DataMember(Name = "uts")]
        public string TimeStart { get; set; }

        // tool end time
        [DataMember(Name = "ute")]
        public string TimeEnd { get; set; }

        // tool version
        [DataMember(Name = "ver")]
        public string ToolVersion { get; set; }

        // Trigger/source
        [DataMember(Name = "src")]
        public long TriggerSrc { get; set; }

        // machine id from client
        [DataMember(Name = "mid")]
        public string MachineId { get; set; }

        // Computer System Uid
        [DataMember(Name = "comsysUid")]
        public string ComputerSystemUid { get; set; }

        // Crypto Uid
        [DataMember(Name = "cryptoUid")]
        public string CryptoMachineUid { get; set; }

        // Operating system
        [DataMember(Name = "over")]
        public string OSVersion { get; set; }

        [DataMember(Name = "obit")]
        public int OSBitness { get; set; }

        // Language packages
        [DataMember(Name = "mplg")]
        public int MsiProductLanguage { get; set; }

        [DataMember(Name = "mllg")]
        public int MsiLogLanguage { get; set; }

        // MSI execution info: timestamps                                   
        [DataMember(Name = "mmts")]
        public string MsiStartTime { get; set; }

        [DataMember(Name = "mmte")]
        public string MsiEndTime { get; set; }

        // MSI package
        [DataMember(Name = "mnam")]
        public string MsiName { get; set; }

        [DataMember(Name = "pnam")]
        public string MsiProductName { get; set; }

        [DataMember(Name = "mver")]
        public string MsiVersion { get; set; }

        // MSI return code
        [DataMember(Name = "mRet")]
        public int MsiMainEngineReturnCode { get; set; }

        [DataMember(Name = "mtyp")]
        public int InstallationType { get; set; }

        // Failur Info
        [DataMember(Name = "mErr")]
        public long MsiErrorCode { get; set; }

        [DataMember(Name = "mAct")]
        public string MsiFailingAction { get; set; }

        [DataMember(Name = "mOpr")]
        public string MsiFailingOperation { get; set; }

        [DataMember(Name = "mCat")]
        public long MsiActionObjectCategory { get; set; }

        [DataMember(Name = "mobj")]
        public string MsiActionObject { get; set; }

        [DataMember(Name = "minf")]
        public string MsiActionInfo { get; set; }

        [DataMember(Name = "mapr")]
        public long MsiActionParam { get; set; }

        [DataMember(Name = "rsol")]
        public string Resolution { get; set; }
    }

    public class DataBundle : LibCoreDC
    {
    }

    public static class DataParser
    {
        /// <summary>
        /// Convert the <see cref="MsiLogAnalyzer"/> into <see cref="DataBundle"/>
        /// </summary>
        /// <returns>Instance of <see cref="DataBundle"/> containing only failures/exceptions identified in the log</returns>
        public static DataBundle Convert()
        {
            DataBundle dataBundle = new DataBundle
            {
                // Always available
                SessionId = MsiLogAnalyzer.SessionId,
                TimeStart = MsiLogAnalyzer.StartTime,
                TimeEnd = MsiLogAnalyzer.EndTime,
                ToolVersion = MsiLogAnalyzer.ToolVersion,
                TriggerSrc = MsiLogAnalyzer.TriggerSrc,

                MachineId = RegSettings.GetMachineId(),

                OSVersion = EnvironmentInfo.OSVersion,
                OSBitness = EnvironmentInfo.OSBit,

                MsiProductLanguage = MsiLogAnalyzer.MsiInfoInstance.MsiProductLanguageId,
                MsiLogLanguage = MsiLogAnalyzer.MsiInfoInstance.MsiLogLanguageId,
            };

            // The below may be NULL
            DateTime indicatorUTCTime = MsiLogAnalyzer.MsiInfoInstance.MsiStartTime; // bad wording -- it is time, not time stamp
            indicatorUTCTime = indicatorUTCTime.ToUniversalTime();
            dataBundle.MsiStartTime = indicatorUTCTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            // !!! IMPORTANT !!! You may only use the leading 27 chars of "o": 2017-02-12T23:50:19.5375000

            indicatorUTCTime = MsiLogAnalyzer.MsiInfoInstance.MsiEndTime; // bad wording -- it is time, not time stamp
            indicatorUTCTime = indicatorUTCTime.ToUniversalTime();
            dataBundle.MsiEndTime = indicatorUTCTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

            dataBundle.MsiName = MsiLogAnalyzer.MsiInfoInstance.ProductMsi;
            dataBundle.MsiProductName = MsiLogAnalyzer.MsiInfoInstance.ProductName;
            dataBundle.MsiVersion = MsiLogAnalyzer.MsiInfoInstance.ProductVersion;

            // The return code is parsed with the current culture. Text that is not an integer
            // becomes -1.
            if (int.TryParse(MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture, out _))
            {
                dataBundle.MsiMainEngineReturnCode = int.Parse(MsiLogAnalyzer.MsiInfoInstance.MainEngineReturnCode, System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                dataBundle.MsiMainEngineReturnCode = -1; // -1 means MSI log is Incomplete or the number in log cannot be parsed.
            }

            // MSI Info: Failure info
            dataBundle.InstallationType = (int)MsiLogAnalyzer.MsiErrorInfoInstance.TheInstallType;
            if (!String.IsNullOrEmpty(MsiLogAnalyzer.MsiErrorInfoInstance.ErrorCode))
            {
                try
                {
                    // A hex error code is read as hex, a decimal one as decimal; other text throws and gives -1.
                    dataBundle.MsiErrorCode = MsiLogAnalyzer.MsiErrorInfoInstance.GetErrorCode();
                }
                catch
                {
                    dataBundle.MsiErrorCode = -1;
                }
            }
            else
            {
                dataBundle.MsiErrorCode = -1; // -1 means MSI log is Incomplete or the MSI contains syntax error or an interior failur.
            }
            dataBundle.MsiFailingAction = MsiLogAnalyzer.MsiErrorInfoInstance.Action;
            dataBundle.MsiFailingOperation = MsiLogAnalyzer.MsiErrorInfoInstance.Operation;
            dataBundle.MsiActionObjectCategory = (int)MsiLogAnalyzer.MsiErrorInfoInstance.ActionObjectCategory;
            dataBundle.MsiActionObject = MsiLogAnalyzer.MsiErrorInfoInstance.ActionObjectInfo;
            dataBundle.MsiActionInfo = MsiLogAnalyzer.MsiErrorInfoInstance.ActionDataStr;
            // Fixed value of 1 on every record.
            dataBundle.MsiActionParam = 1; // Usage statistics
            // Either identifier may be null when the lookup fails or returns a placeholder.
            dataBundle.ComputerSystemUid = CommonUtils.GetComputerSystemUid();
            dataBundle.CryptoMachineUid = CommonUtils.GetCryptoMachineUid();

            dataBundle.Resolution = MsiLogAnalyzer.TroubleshootInfoInstance?.KBArticle;

            return dataBundle;
        }
    }
    #endregion
}
