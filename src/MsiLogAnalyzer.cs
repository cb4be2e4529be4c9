/*
 * Analyzes a Windows Installer log to name the failing action, its error code, its operation and
 * the object it touched, then asks an ErrorTroubleshooter for a resolution. Results live in static
 * state shared by all callers, and every text match uses the LocalTokens strings loaded from
 * resources. ProcessMsiLog parses basic facts and stops on return code 0 or 3010. Otherwise it
 * runs SwitchLanguage, LoadResources and UpdateResources in that order, so the tokens fit the
 * log's language. A line pass then tracks the candidate action and its messages up to the
 * return-value-3 marker, and IdentifyActionObjectCategory classifies those messages before
 * FindResolution runs.
 */
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using Obrotro.MSILogAnalyzer.Resources;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using Obrotro.MSILogAnalyzer.ErrorTroubleshooting;

namespace Obrotro.MSILogAnalyzer
{
    /// <summary>
    /// Defines Static Methods for Msi LogAnalyzer
    /// </summary>
    public static class MsiLogAnalyzer
    {
        /// <summary>
        /// this object is used to enforce locking.
        /// </summary>
        private static readonly object lockObject = new object();

        #region Private Variables
        /// <summary>
        /// Property that stores details of the failing Msi
        /// </summary>
        private static MsiInfo _info = new MsiInfo();

        /// <summary>
        /// Property that stores the Msi Error Information
        /// </summary> 
        private static MsiErrorInfo _errorInfo = new MsiErrorInfo();

        /// <summary>
        /// Property that stores troubleshooting Information
        /// </summary>
        private static TroubleshootInfo _troubleshootInfo = new TroubleshootInfo();

        /// <summary>
        /// Object Category of the Action
        /// </summary>
        private static ObjectCategory _actionObjectCategory;

        /// <summary>
        /// Object Specific Information for the Action 
        /// </summary>
        private static string _actionObjectInfo;

        /// <summary>
        /// Trigger Source 
        /// </summary>
        static TriggerSource triggerSource;
        #endregion

        #region Properties

        /// <summary>
        /// Property that stores details of the failing Msi
        /// </summary>
        public static MsiInfo MsiInfoInstance
        {
            // ProcessMsiLog fills this shared instance field by field, and ResetObject swaps in a
            // new one. A caller that kept the old reference before a reset still sees the old
            // data, because only the static field is replaced.
            get { return _info; }
            set { _info = value; }
        }

        /// <summary>
        /// Property that stores the Msi Error Information
        /// </summary>
        public static MsiErrorInfo MsiErrorInfoInstance
        {
            // The error record built up during ProcessMsiLog. Its ErrorCode, Action and Operation
            // are later copied into a new MsiErrorInfo that is handed to FindResolution.
            get { return _errorInfo; }
            set { _errorInfo = value; }
        }

        /// <summary>
        /// Property that stores troubleshooting Information
        /// </summary>
        public static TroubleshootInfo TroubleshootInfoInstance
        {
            // Set only by ProcessMsiLog, and only when a non-empty error code was found. The early
            // success return and the empty-path return leave whatever value an earlier run stored
            // here.
            get { return _troubleshootInfo; }
            set { _troubleshootInfo = value; }
        }

        /// <summary>
        /// Object Category of the Action
        /// </summary>
        public static ObjectCategory ObjectCategoryInstance
        {
            // Together with ActionObjectInfoInstance, this acts as an in/out slot for
            // IdentifyActionObjectCategory. ProcessMsiLog seeds it from MsiErrorInfoInstance
            // before each call and copies it back afterwards, because the method writes it only
            // when it finds a match.
            get { return _actionObjectCategory; }
            set { _actionObjectCategory = value; }
        }

        /// <summary>
        /// Object Specific Information for the Action 
        /// </summary>
        public static string ActionObjectInfoInstance
        {
            // The same in/out slot for the object text. If IdentifyActionObjectCategory finds
            // nothing, the seeded value comes back unchanged.
            get { return _actionObjectInfo; }
            set { _actionObjectInfo = value; }
        }

        /// <summary>
        /// Tool XML Schema Definition
        /// </summary>
        public static string ToolXmlSchema { get { return LocalTokens.xmlSchema; } }

        /// <summary>
        /// Gets or sets the SessionID
        /// </summary>
        public static string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the Tool version 
        /// </summary>
        public static string ToolVersion { get; set; }

        /// <summary>
        /// Gets or sets the Tool start time
        /// </summary>
        public static string StartTime { get; set; }

        /// <summary>
        /// Gets or sets the Tool end time
        /// </summary>
        public static string EndTime { get; set; }

        /// <summary>
        /// Gets or sets the ResourceManager object based on culture
        /// </summary>
        public static ResourceManager ResourceMgr { get; private set; }

        /// <summary>
        /// Get the Culture info for log
        /// </summary>
        public static CultureInfo MsiLogCulture { get; private set; }

        /// <summary>
        /// Get the Culture info for Msi
        /// </summary>
        public static CultureInfo MsiProductCulture { get; private set; }

        /// <summary>
        /// Gets or sets the MSI Log Analyzer Tool Trigger Source ID.
        /// </summary>
        public static Int64 TriggerSrc
        {
            // The getter converts the enum to int, which then widens to Int64. The setter narrows
            // the Int64 to int before converting. In the default unchecked context, a value
            // outside the int range keeps only its low 32 bits, and any int becomes an enum value
            // even without a named member.
            get { return (int)triggerSource; }
            set { triggerSource = (TriggerSource)((int)value); }
        }
        #endregion
        /// <summary>
        /// Reset MSI Log Analyzer
        /// </summary>
        public static void ResetObject()
        {
            //Reset data
            EndTime = "";
            // The string properties are reset to empty strings, not null. Code that reads them
            // after a reset can therefore call string members on them without a null check.
            SessionId = "";
            StartTime = "";
            ToolVersion = "";
            // Casts through the setter above, so the trigger source becomes the enum value whose
            // underlying number is 0.
            TriggerSrc = 0;
            // ProcessMsiLog later sets 1 for 32-bit or 2 for 64-bit, so 0 is the only value that
            // means no run has set it since the reset.
            EnvironmentInfo.OSBit = 0;
            // New objects replace the shared error and product records, so the next ProcessMsiLog
            // starts from their constructor defaults.
            MsiErrorInfoInstance = new MsiErrorInfo();
            MsiInfoInstance = new MsiInfo();
        }

        /// <summary>
        /// Switch culture
        /// </summary>
        /// <param name="msiloglangId">Msi Log Language Id</param>
        /// <param name="msiproductlangId">Msi Product Language Id</param>
        public static void SwitchLanguage(int msiloglangId, int msiproductlangId)
        {
            // Both cultures and the ResourceManager are written under one lock, so a reader
            // holding the same lock never sees a half-switched set. LoadResources calls this while
            // already holding the lock; that works because Monitor locks are re-entrant on the
            // same thread.
            lock (lockObject)
            {
                // Maps a language ID to a neutral name, and CreateSpecificCulture then picks a
                // specific culture for it; for example, 1041 gives "ja", which becomes ja-JP. Both
                // 1046 and 2070 map to "pt". Any ID without a case, including 0 or a negative
                // number, falls back to English.
                switch (msiloglangId)
                {
                    case 1041:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("ja");
                        break;
                    case 1031:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("de");
                        break;
                    case 1033:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("en");
                        break;
                    case 1034:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("es");
                        break;
                    case 1046:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("pt");
                        break;
                    case 2070:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("pt");
                        break;
                    case 1036:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("fr");
                        break;
                    case 9:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("zh-cn");
                        break;
                    default:
                        MsiLogCulture = CultureInfo.CreateSpecificCulture("en");
                        break;
                }

                // The product culture uses the same table but is chosen on its own. A log in one
                // language can describe a product in another; for example, 1031 and 1033 give
                // German log tokens but English product-name tokens.
                switch (msiproductlangId)
                {
                    case 1041:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("ja");
                        break;
                    case 1031:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("de");
                        break;
                    case 1033:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("en");
                        break;
                    case 1034:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("es");
                        break;
                    case 1046:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("pt");
                        break;
                    case 2070:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("pt");
                        break;
                    case 1036:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("fr");
                        break;
                    case 9:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("zh-cn");
                        break;
                    default:
                        MsiProductCulture = CultureInfo.CreateSpecificCulture("en");
                        break;
                }
                // The manager only names the base resource and the assembly; the culture is passed
                // to each GetString call. Creating a new one on every switch therefore changes no
                // lookup result by itself.
                ResourceMgr = new ResourceManager("Obrotro.MSILogAnalyzer.Resources.Resources", typeof(MsiLogAnalyzer).Assembly);
            }
        }

        /// <summary>
        /// Loads text resources based on culture
        /// </summary>
        public static void LoadResources()
        {
            // Takes the same lock as SwitchLanguage, so tokens are never read while the cultures
            // are being replaced.
            lock (lockObject)
            {
                //condition check
                if (ResourceMgr == null)
                {
                    // With no earlier switch, English is used for both the log and the product.
                    // This makes sure the cultures and ResourceMgr are set before the GetString
                    // calls below.
                    SwitchLanguage(1033, 1033);
                }
                // Five tokens are read in the product culture: the product name, version and
                // language, prodstoptoken1 and xmlSchema. All the others are read in the log
                // culture. Each token is later searched for or concatenated into search strings.
                // GetString falls back to the neutral resources when a culture lacks a name.
                LocalTokens.productName = ResourceMgr.GetString("MSIProductName_text", MsiProductCulture);
                LocalTokens.productVersion = ResourceMgr.GetString("MSIProductVersion_text", MsiProductCulture);
                LocalTokens.productLanguage = ResourceMgr.GetString("MSIProductLanguage_text", MsiProductCulture);
                // This value is read first in the log culture, but UpdateResources may replace it
                // with a value chosen from the log's own "LangId=" text or from a French product
                // culture.
                LocalTokens.returnValue = ResourceMgr.GetString("MSIReturnValue_text", MsiLogCulture);
                LocalTokens.product = ResourceMgr.GetString("MSIProduct_text", MsiLogCulture);
                LocalTokens.error2 = ResourceMgr.GetString("MSIError2_text", MsiLogCulture);
                LocalTokens.stoptoken0 = ResourceMgr.GetString("MSIStopToken0_text", MsiLogCulture);
                LocalTokens.stoptoken1 = ResourceMgr.GetString("MSIStopToken1_text", MsiLogCulture);
                LocalTokens.stoptokennospace = ResourceMgr.GetString("MSIStopTokenNoSpace_text", MsiLogCulture);
                LocalTokens.actionstart = ResourceMgr.GetString("MSIActionstart_text", MsiLogCulture);
                LocalTokens.msiservertoken = ResourceMgr.GetString("MSIServer_text", MsiLogCulture);
                LocalTokens.msipackageextractedtoken = ResourceMgr.GetString("MSIPackageExtracted_text", MsiLogCulture);
                LocalTokens.msipackageretrievedtoken = ResourceMgr.GetString("MSIPackageRetrieved_text", MsiLogCulture);
                LocalTokens.msicustomactionscheduletoken = ResourceMgr.GetString("MSICustomActionSchedule_text", MsiLogCulture);
                LocalTokens.msitargettoken = ResourceMgr.GetString("MSITarget_text", MsiLogCulture);
                LocalTokens.msiactiontypetoken = ResourceMgr.GetString("MSIActionType_text", MsiLogCulture);
                LocalTokens.msicustomactiondatatoken = ResourceMgr.GetString("MSICustomActionData_text", MsiLogCulture);
                LocalTokens.msidisablerollbacktoken = ResourceMgr.GetString("MSIDisableRollback_text", MsiLogCulture);
                LocalTokens.msirollbackinfotoken = ResourceMgr.GetString("MSIRollbackInfo_text", MsiLogCulture);
                LocalTokens.msiactionstartnametoken = ResourceMgr.GetString("MSIActionStartName_text", MsiLogCulture);
                LocalTokens.msiinvokingremotecustomactiontoken = ResourceMgr.GetString("MSIInvokingremotecustomaction_text", MsiLogCulture);
                LocalTokens.msientrypointtoken = ResourceMgr.GetString("MSIEntrypoint_text", MsiLogCulture);
                LocalTokens.msiexecutingoptoken = ResourceMgr.GetString("MSIExecutingop_text", MsiLogCulture);
                LocalTokens.msinotetoken = ResourceMgr.GetString("MSINote_text", MsiLogCulture);
                LocalTokens.msinote2token = ResourceMgr.GetString("MSINote2_text", MsiLogCulture);
                LocalTokens.msierrortoken = ResourceMgr.GetString("MSIError_text", MsiLogCulture);
                LocalTokens.msicustomactiontoken = ResourceMgr.GetString("MSICustomAction_text", MsiLogCulture);
                LocalTokens.msireturnedactualerrorcodetoken = ResourceMgr.GetString("MSIReturnedActualErrorCode_text", MsiLogCulture);
                LocalTokens.msiselectactiontoken = ResourceMgr.GetString("MSISelectAction_text", MsiLogCulture);
                LocalTokens.msiinstallerrollbacktoken = ResourceMgr.GetString("MSIInstallerRollback_text", MsiLogCulture);
                LocalTokens.msiexecutingactiontoken = ResourceMgr.GetString("MSIExecutingAction_text", MsiLogCulture);
                LocalTokens.msicontactvendoractiontoken = ResourceMgr.GetString("MSIContactVendorAction_text", MsiLogCulture);
                LocalTokens.msiclienttoken = ResourceMgr.GetString("MSIClient_text", MsiLogCulture);
                LocalTokens.msidebugerrortoken = ResourceMgr.GetString("MSIDebugError_text", MsiLogCulture);
                LocalTokens.msimainenginethreadisreturningtoken = ResourceMgr.GetString("MSIMainEngineThreadisreturning_text", MsiLogCulture);
                LocalTokens.prodstoptoken1 = ResourceMgr.GetString("MSIProdStopToken1_text", MsiProductCulture);
                LocalTokens.operationentrytoken = ResourceMgr.GetString("MSIEntryOperationToken_text", MsiLogCulture);
                // ToolXmlSchema returns this field, so that property stays at its earlier value
                // until LoadResources has run.
                LocalTokens.xmlSchema = ResourceMgr.GetString("XmlSchema_text", MsiProductCulture);
            }
        }

        /// <summary>
        /// Switch the Text Resources Culture And Read the appropriate values.
        /// </summary>
        /// <param name="fullContent"></param>
        public static void UpdateResources(string fullContent)
        {
            //For the localized installations , we need to dynamically switch the locale, since the text tokens are locale dependant.
            if (fullContent.Contains(LocalTokens.returnValue + " 3" + LocalTokens.stoptokennospace) || fullContent.Contains(LocalTokens.returnValue + "\u00A0" + ": 3" + LocalTokens.stoptokennospace) || fullContent.Contains(LocalTokens.returnValue + ": 3" + LocalTokens.stoptokennospace))
            {
                // Reached when the log already holds the return-value-3 marker built from the
                // current tokens. It may be followed by a space, by a non-breaking space and ": ",
                // or by ": ". Since the loaded tokens already match the log text, nothing is
                // replaced.
                return;
            }
            //Condition Check
            if (MsiProductCulture.LCID == 1036)
            {
                // For a French product culture, only returnValue is replaced, by a fixed literal;
                // the other tokens keep their LoadResources values. MsiProductCulture is read
                // without a null check here, so SwitchLanguage must have run first.
                LocalTokens.returnValue = "Valeur renvoyée";
                return;
            }

            // Uses the last "LangId=" in the log and reads up to the next comma. Example:
            // "LangId=1041," gives "1041". Without a "LangId=" or a comma after it the LangId is empty.
            int startIndex = fullContent.LastIndexOf("LangId=", StringComparison.OrdinalIgnoreCase);
            int endIndex = startIndex < 0 ? -1 : fullContent.IndexOf(',', startIndex);
            // startIndex + 7 skips the seven characters of "LangId=", and the search ignores case.
            // Example: with "LangId=" at index 100 and the comma at 111, Substring(107, 4) gives
            // "1036". The comma search runs over the whole rest of the text, so any text before
            // the next comma is taken.
            string langId = endIndex < 0 ? "" : fullContent.Substring(startIndex + 7, endIndex - startIndex - 7);
            // English is the default whenever the LangId is empty or not numeric. A failed
            // TryParse sets langInt to 0 but leaves culture as English.
            int langInt = 1033;
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en");
            if (!string.IsNullOrEmpty(langId))
            {
                bool converted = int.TryParse(langId, out langInt);

                if (converted)
                {
                    // Uses the same ID-to-culture table as SwitchLanguage, so for example 2070 and
                    // 1046 both give Portuguese tokens here too.
                    switch (langInt)
                    {
                        case 1041:
                            culture = CultureInfo.CreateSpecificCulture("ja");
                            break;
                        case 1031:
                            culture = CultureInfo.CreateSpecificCulture("de");
                            break;
                        case 1033:
                            culture = CultureInfo.CreateSpecificCulture("en");
                            break;
                        case 1034:
                            culture = CultureInfo.CreateSpecificCulture("es");
                            break;
                        case 1046:
                            culture = CultureInfo.CreateSpecificCulture("pt");
                            break;
                        case 2070:
                            culture = CultureInfo.CreateSpecificCulture("pt");
                            break;
                        case 1036:
                            culture = CultureInfo.CreateSpecificCulture("fr");
                            break;
                        case 9:
                            culture = CultureInfo.CreateSpecificCulture("zh-cn");
                            break;
                        default:
                            culture = CultureInfo.CreateSpecificCulture("en");
                            break;
                    }
                }
            }
            // Only these four tokens switch to the LangId culture; every other token keeps the
            // culture chosen by SwitchLanguage. ResourceMgr must already exist, which
            // LoadResources guarantees when it runs first.
            LocalTokens.returnValue = ResourceMgr.GetString("MSIReturnValue_text", culture);
            LocalTokens.error2 = ResourceMgr.GetString("MSIError2_text", culture);
            LocalTokens.msierrortoken = ResourceMgr.GetString("MSIError_text", culture);
            LocalTokens.product = ResourceMgr.GetString("MSIProduct_text", culture);
        }

        /// <summary>
        /// Get Installation Mode
        /// </summary>
        /// <param name="installationMode">Integer input</param>
        /// <returns></returns>
        public static InstallType GetInstallType(int installationMode)
        {
            InstallType installType;
            // 0 gives Install, 1 gives Upgrade and 2 gives Remove. Every other value, including
            // negative ones, also gives Install.
            switch (installationMode)
            {
                case 0:
                    installType = InstallType.Install;
                    break;
                case 1:
                    installType = InstallType.Upgrade;
                    break;
                case 2:
                    installType = InstallType.Remove;
                    break;
                default:
                    installType = InstallType.Install;
                    break;
            }
            return installType;
        }

        /// <summary>
        /// Processes MSI log
        /// </summary>
        /// <param name="msiLogFile">Full Path of the Msi log file</param>
        /// <param name="isX64">is running on 32-Bit or 64-bit</param>
        /// <param name="triggerSource">Tool Trigger Source</param>
        /// <param name="installationMode">Installation</param>
        public static void ProcessMsiLog(string msiLogFile, bool isX64, TriggerSource triggerSource, int installationMode)
        {
            // The whole analysis runs under the shared lock, so two concurrent calls cannot
            // interleave their writes to the static records. The nested calls to SwitchLanguage,
            // LoadResources and IdentifyActionObjectCategory re-enter the same lock.
            lock (lockObject)
            {
                //Condition Check
                if (string.IsNullOrEmpty(msiLogFile))
                {
                    // An empty path returns before StartTime, ToolVersion or any record is
                    // touched, so the results of a previous run stay in place.
                    return;
                }

                // The "o" format writes a round-trip ISO 8601 UTC timestamp with invariant
                // culture, so the text does not depend on the machine's culture settings.
                StartTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                ToolVersion = Util.GetAssemblyVersion(Assembly.GetAssembly(typeof(MsiLogAnalyzer)));

                if (isX64)
                {
                    // 2 marks a 64-bit run and 1 a 32-bit run, so a non-zero OSBit shows that an
                    // analysis has started since ResetObject.
                    EnvironmentInfo.OSBit = 2;
                }
                else
                {
                    EnvironmentInfo.OSBit = 1;
                }
                //Library Code
                Log.Init(Assembly.GetExecutingAssembly().GetName().Name);

                string line;
                // These locals form the scan state. isMainThreadReturned ends the main loop.
                // isErrorinUnknownMsg freezes action tracking once rollback begins after an error.
                // isMsiactionstarted is set by the first product error line. action1603 holds the
                // current candidate failing action, and action1603Time holds its start time.
                bool isMainThreadReturned = false;
                bool isErrorinUnknownMsg = false;
                bool isMsiactionstarted = false;
                string action1603 = "";
                DateTime action1603Time = default(DateTime);
                //initalize with null strings
                MsiErrorInfoInstance.ErrorCode = "";
                MsiErrorInfoInstance.Action = "";
                MsiErrorInfoInstance.ActionData = "";
                MsiErrorInfoInstance.Operation = "";
                // Starts at "0" so that the success check below treats a log as successful unless
                // GetMsiInfo finds another main engine return code.
                MsiInfoInstance.MainEngineReturnCode = "0";
                TriggerSrc = (int)triggerSource;

                // Scheduled custom actions are keyed by their target, and server action starts by
                // their name. The key "UnfinishedCustomActionSchedule" holds a schedule line whose
                // text continues on a later line. After the scan, the Operation is looked up here
                // to find the action it belongs to.
                Dictionary<string, MsiActionDetails> actions = new Dictionary<string, MsiActionDetails>();
                MsiErrorInfoInstance.FailingBinary = "";
                // The caller's mode is only a starting value. For the LogTool and SmartCheck
                // sources, a server command-line line in the log overwrites it.
                MsiErrorInfoInstance.TheInstallType = GetInstallType(installationMode);
                #region Read Log File and Extract Information

                // Check that the file passed in exits
                if (!File.Exists(msiLogFile))
                    return;


                //Read the full MSI log file to get the msiProperty Values of Interest.
                string fullContent = File.ReadAllText(msiLogFile);
                #region Get Basic information 
                // MainEngineReturnCode, the two language IDs and MsiStartTime are all read from
                // MsiInfoInstance after this call, so the steps below depend on what it fills in
                // from the full text.
                MsiInfoInstance.GetMsiInfo(fullContent);
                #endregion
                // Codes "0" and "3010" count as success. NA placeholders are stored, no language
                // switch or line scan happens, FindResolution is never called, and EndTime keeps
                // its old value because the return comes before it is set.
                if (MsiInfoInstance.MainEngineReturnCode.Equals("0", StringComparison.OrdinalIgnoreCase) || MsiInfoInstance.MainEngineReturnCode.Equals("3010", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine("No Errors Detected");
                    MsiErrorInfoInstance.ErrorCode = "0";
                    MsiErrorInfoInstance.Action = "NA";
                    MsiErrorInfoInstance.ActionData = "NA";
                    MsiErrorInfoInstance.ActionDataInt = "0";
                    MsiErrorInfoInstance.ActionDataStr = "NA";
                    MsiErrorInfoInstance.ActionObjectCategory = ObjectCategory.Other;
                    MsiErrorInfoInstance.ActionObjectInfo = "NA";
                    MsiErrorInfoInstance.ActionStartTime = MsiInfoInstance.MsiStartTime;
                    MsiErrorInfoInstance.FailingBinary = "NA";
                    MsiErrorInfoInstance.TheInstallType = InstallType.Install;
                    return;
                }
                // The order matters. SwitchLanguage picks the cultures, LoadResources reads every
                // token in them, and UpdateResources may replace four tokens from the log text.
                // Only after all three do the token comparisons in the loop below match the log's
                // language.
                SwitchLanguage(MsiInfoInstance.MsiLogLanguageId, MsiInfoInstance.MsiProductLanguageId);
                LoadResources();
                UpdateResources(fullContent);
                //find out Failing Action, Operation Category and Operation Specific Data
                var logReader = new StringReader(fullContent);
                // True between a CustomActionSchedule line that ends without ')' and lacks
                // "Target=" and the later line that carries "Target=".
                bool UnfinishedCustomActionSchedule = false;
                // These lists keep the messages of the block before the current candidate action.
                // They are replaced, not appended to, each time a new block starts, and are merged
                // in front of the final messages after post-processing.
                var tmpUnknownMsgs = new List<string>();
                var tmpMsisMsgs = new List<string>();

                // ReadLine runs before the flag is tested. So when isMainThreadReturned gets set,
                // the next line is still read, skipped here, and left in line for the tail loop
                // below to handle first.
                while ((line = logReader.ReadLine()) != null && !isMainThreadReturned)
                {
                    #region Read Line Set Install Type of the Msi Installation/Removal
                    // This test uses the triggerSource parameter, not the static field. A server
                    // "Command Line:" line containing "REMOVE" anywhere marks a removal. Otherwise
                    // it marks an install, which also replaces an Upgrade the caller passed in.
                    if (triggerSource == TriggerSource.LogTool || triggerSource == TriggerSource.SmartCheck)
                    {
                        if (line.Contains(LocalTokens.msiservertoken) && line.Contains("Command Line:"))
                        {
                            MsiErrorInfoInstance.TheInstallType = (line.Contains("REMOVE") ? InstallType.Remove : InstallType.Install);
                        }
                    }

                    #endregion

                    #region Read Line Get Product Name/Version/MSI Path
                    // Takes the product name between "ProductName=" and ",PackageName" from the
                    // ProductInfo operation line, trimmed of surrounding spaces.
                    if (line.Contains("Executing op: ProductInfo(ProductKey=") && line.Contains("ProductName="))
                    {
                        MsiInfoInstance.ProductName = Util.FindToken(line, "ProductName=", ",PackageName").Trim();
                    }

                    // The extracted-package token followed by a space is expected to carry the
                    // package path in single quotes; the path between the quotes becomes
                    // ProductMsi.
                    if (line.Contains(LocalTokens.msipackageextractedtoken + " "))
                    {
                        MsiInfoInstance.ProductMsi = Util.FindToken(line, LocalTokens.msipackageextractedtoken + " '", "'");
                    }

                    // The version runs from the version token plus ": " up to stoptoken1 followed
                    // by the product-language token.
                    if (line.Contains(LocalTokens.productVersion + " "))
                    {
                        MsiInfoInstance.ProductVersion = Util.FindToken(line, LocalTokens.productVersion + ": ", LocalTokens.stoptoken1 + LocalTokens.productLanguage);
                    }
                    #endregion
                    #region 1603 block
                    // When the current candidate action's own line reports 1603 translated to
                    // success by continue marking, that action did not fail. The candidate is
                    // cleared, its messages move to the tmp lists, and the error fields reset. As
                    // the head of an if/else chain, such a line skips every branch below.
                    if (!string.IsNullOrEmpty(action1603) && line.Contains(action1603) && line.Contains("returned actual error code 1603 but will be translated to success due to continue marking"))
                    {
                        action1603 = "";
                        tmpMsisMsgs = new List<string>(MsiErrorInfoInstance.MsisMessages);
                        tmpUnknownMsgs = new List<string>(MsiErrorInfoInstance.UnknownMessages);
                        MsiErrorInfoInstance.UnknownMessages.Clear();
                        MsiErrorInfoInstance.MsisMessages.Clear();
                        MsiErrorInfoInstance.ErrorCode = "";
                        MsiErrorInfoInstance.Operation = "";
                        MsiErrorInfoInstance.ActionData = "";
                    }
                    else if (line.ToUpper(CultureInfo.CurrentCulture).Contains(".MSI'"))
                    {
                        if (line.Contains(LocalTokens.msipackageextractedtoken + ": "))
                        {
                            MsiInfoInstance.ProductMsi = Util.FindToken(line, LocalTokens.msipackageextractedtoken + ": '", "'");
                        }
                        else if (line.Contains(": " + LocalTokens.msipackageretrievedtoken + ": "))
                        {
                            MsiInfoInstance.ProductMsi = Util.FindToken(line, ": " + LocalTokens.msipackageretrievedtoken + ": '", "'");
                        }
                    }
                    #endregion
                    else
                    {
                        // The name runs from two characters after the first colon (the colon and
                        // one space) up to prodstoptoken1. Example: if the text after the name
                        // token is ": Foo App" followed by the stop token, colonIndex is 0 and
                        // stopIndex is 9, so Substring(2, 7) gives "Foo App".
                        if (line.Contains(LocalTokens.productName) && line.Contains(LocalTokens.productVersion))
                        {
                            int productNameIndex = line.IndexOf(LocalTokens.productName, StringComparison.CurrentCulture);
                            string tempToken = line.Substring(productNameIndex + LocalTokens.productName.Length);
                            int colonIndex = tempToken.IndexOf(":", StringComparison.CurrentCulture);
                            int stopIndex = tempToken.IndexOf(LocalTokens.prodstoptoken1, StringComparison.CurrentCulture);
                            MsiInfoInstance.ProductName = tempToken.Substring(colonIndex + 2, stopIndex - colonIndex - 2).Trim();

                            // The version is searched for only in the text after the product name,
                            // using the same colon-plus-two rule. Unlike the name, it is not
                            // trimmed.
                            int productVerIndex = tempToken.IndexOf(LocalTokens.productVersion, StringComparison.CurrentCulture);
                            tempToken = tempToken.Substring(productVerIndex + LocalTokens.productVersion.Length);
                            colonIndex = tempToken.IndexOf(":", StringComparison.CurrentCulture);
                            stopIndex = tempToken.IndexOf(LocalTokens.prodstoptoken1, StringComparison.CurrentCulture);
                            MsiInfoInstance.ProductVersion = tempToken.Substring(colonIndex + 2, stopIndex - colonIndex - 2);
                        }
                        #region Read Line Get Failed Customactionschedule details
                        // A scheduled custom action gets its name from the text up to the first
                        // comma after the token. The time comes from between ") [" and "]:" with
                        // the part after the last colon dropped; for example, "12:34:56:789"
                        // becomes "12:34:56". A time-only string parses onto the current date,
                        // which is replaced later.
                        if (line.Contains(LocalTokens.msicustomactionscheduletoken))
                        {
                            var action = new MsiActionDetails
                            {
                                ActionName = Util.FindToken(line, LocalTokens.msicustomactionscheduletoken, ","),
                            };

                            string timeStampToken = Util.FindToken(line, ") [", "]:");
                            action.ActionStartTime = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);

                            // Without CustomActionData, the target ends at ",)". With it, the
                            // target ends at the comma that comes before the data token.
                            action.ActionTarget = !line.Contains(LocalTokens.msicustomactiondatatoken) ? Util.FindToken(line, LocalTokens.msitargettoken, ",)") : Util.FindToken(line, LocalTokens.msitargettoken, "," + LocalTokens.msicustomactiondatatoken);

                            action.ActionType = Util.FindToken(line, LocalTokens.msiactiontypetoken, ",");
                            // The closing marks are tried in order: "')", then "\")", then ")".
                            // Quoted data therefore ends at its closing quote and parenthesis, and
                            // a bare ')' inside quoted data does not end it.
                            if (line.Contains(LocalTokens.msicustomactiondatatoken))
                            {
                                if (line.Contains("')"))
                                {
                                    action.ActionData = Util.FindToken(line, LocalTokens.msicustomactiondatatoken + "=", "')");
                                }
                                else if (line.Contains("\")"))
                                {
                                    action.ActionData = Util.FindToken(line, LocalTokens.msicustomactiondatatoken + "=", "\")");
                                }
                                else if (line.Contains(")"))
                                {
                                    action.ActionData = Util.FindToken(line, LocalTokens.msicustomactiondatatoken + "=", ")");
                                }
                            }

                            // A line that does not end with ')' and has no "Target=" continues on
                            // a later line, so it is parked under the placeholder key, replacing
                            // any earlier parked one. Complete lines are keyed by target, and a
                            // later schedule with the same target overwrites the earlier one.
                            if (line[line.Length - 1] != ')' && !line.Contains("Target="))
                            {
                                UnfinishedCustomActionSchedule = true;
                                if (actions.ContainsKey("UnfinishedCustomActionSchedule"))
                                {
                                    actions["UnfinishedCustomActionSchedule"] = action;
                                }
                                else
                                {
                                    actions.Add("UnfinishedCustomActionSchedule", action);
                                }
                            }
                            else if (actions.ContainsKey(action.ActionTarget))
                            {
                                actions[action.ActionTarget] = action;
                            }
                            else
                            {
                                actions.Add(action.ActionTarget, action);
                            }
                        }
                        // The first later line with "Target=" completes the parked schedule. Its
                        // target and data are parsed with the same rules as a single-line
                        // schedule, and the entry moves from the placeholder key to its target
                        // key.
                        if (UnfinishedCustomActionSchedule & line.Contains("Target="))
                        {
                            UnfinishedCustomActionSchedule = false;
                            var unfinishedCustomAction = actions["UnfinishedCustomActionSchedule"];

                            if (!line.Contains(LocalTokens.msicustomactiondatatoken))
                            {
                                unfinishedCustomAction.ActionTarget = Util.FindToken(line, LocalTokens.msitargettoken, ",)");
                            }
                            else
                            {
                                unfinishedCustomAction.ActionTarget = Util.FindToken(line, LocalTokens.msitargettoken, "," + LocalTokens.msicustomactiondatatoken);
                            }

                            if (line.Contains(LocalTokens.msicustomactiondatatoken))
                            {
                                if (line.Contains("')"))
                                {
                                    unfinishedCustomAction.ActionData = Util.FindToken(line, LocalTokens.msicustomactiondatatoken + "=", "')");
                                }
                                else if (line.Contains("\")"))
                                {
                                    unfinishedCustomAction.ActionData = Util.FindToken(line, LocalTokens.msicustomactiondatatoken + "=", "\")");
                                }
                                else if (line.Contains(")"))
                                {
                                    unfinishedCustomAction.ActionData = Util.FindToken(line, LocalTokens.msicustomactiondatatoken + "=", ")");
                                }
                            }

                            if (actions.ContainsKey(unfinishedCustomAction.ActionTarget))
                            {
                                actions[unfinishedCustomAction.ActionTarget] = unfinishedCustomAction;
                            }
                            else
                            {
                                actions.Add(unfinishedCustomAction.ActionTarget, unfinishedCustomAction);
                            }
                            actions.Remove("UnfinishedCustomActionSchedule");
                        }
                        #endregion

                        #region Rolled back if disable rollback or rollback info present
                        // Once a product error line has set isMsiactionstarted, the first
                        // DisableRollback or RollbackInfo line sets isErrorinUnknownMsg. From then
                        // on, the action-tracking branches below never run, so actions that roll
                        // back cannot replace the failing one.
                        if (isMsiactionstarted)
                        {
                            if (line.Contains(LocalTokens.msidisablerollbacktoken) || line.Contains(LocalTokens.msirollbackinfotoken))
                            {
                                isErrorinUnknownMsg = true;
                            }
                        }
                        #endregion

                        #region Find Action Name
                        // A server action-start line takes the text between the first "=" and the
                        // next "," as the action name and as the new candidate. The messages
                        // collected so far move to the tmp lists, replacing their old contents,
                        // and Operation and ErrorCode reset for the new block.
                        if (!isErrorinUnknownMsg && line.Contains(LocalTokens.msiservertoken) && line.Contains(LocalTokens.msiactionstartnametoken))
                        {
                            var action = new MsiActionDetails
                            {
                                ActionName = Util.FindToken(line, "=", ",")
                            };

                            string timeStampToken = Util.FindToken(line, ") [", "]:");
                            action.ActionStartTime = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);

                            if (actions.ContainsKey(action.ActionName))
                            {
                                actions[action.ActionName] = action;
                            }
                            else
                            {
                                actions.Add(action.ActionName, action);
                            }
                            action1603 = Util.FindToken(line, "=", ",");
                            timeStampToken = Util.FindToken(line, ") [", "]:");
                            action1603Time = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);
                            tmpUnknownMsgs = new List<string>(MsiErrorInfoInstance.UnknownMessages);
                            tmpMsisMsgs = new List<string>(MsiErrorInfoInstance.MsisMessages);
                            MsiErrorInfoInstance.UnknownMessages.Clear();
                            MsiErrorInfoInstance.MsisMessages.Clear();
                            MsiErrorInfoInstance.Operation = "";
                            MsiErrorInfoInstance.ErrorCode = "";
                        }
                        #endregion
                        #region Find Standard Action Name
                        else if (!isErrorinUnknownMsg && !line.Contains(LocalTokens.msiservertoken) && line.Contains(LocalTokens.actionstart))
                        {
                            action1603 = Util.FindToken(line, ": ", LocalTokens.stoptokennospace);
                            try
                            {
                                action1603Time = DateTime.Parse(Util.FindToken(line, LocalTokens.actionstart + " ", ": "), CultureInfo.CurrentCulture);
                            }
                            catch (Exception)
                            {
                            }
                            tmpUnknownMsgs = new List<string>(MsiErrorInfoInstance.UnknownMessages);
                            tmpMsisMsgs = new List<string>(MsiErrorInfoInstance.MsisMessages);
                            MsiErrorInfoInstance.UnknownMessages.Clear();
                            MsiErrorInfoInstance.MsisMessages.Clear();
                            MsiErrorInfoInstance.Operation = "";
                            MsiErrorInfoInstance.ErrorCode = "";
                            actions.Clear();
                        }
                        #endregion

                        #region Find Action
                        else if (!isErrorinUnknownMsg && line.Contains(LocalTokens.msiservertoken) && line.Contains(": " + LocalTokens.msiinvokingremotecustomactiontoken + ". "))
                        {
                            // The Operation is everything after the entry-point token up to the
                            // end of the line, since FindToken is given no end marker.
                            MsiErrorInfoInstance.Operation = Util.FindToken(line, LocalTokens.msientrypointtoken + ": ", null);

                            string timeStampToken = Util.FindToken(line, ") [", "]:");
                            MsiErrorInfoInstance.ActionStartTime = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);
                            // The messages are copied to the tmp lists only when one of them holds
                            // " ERROR " or the error token.
                            if (MsiErrorInfoInstance.UnknownMessages.Exists(m => m.Contains(" ERROR ") || m.ToUpper(CultureInfo.CurrentCulture).Contains(LocalTokens.msierrortoken)))
                            {
                                tmpMsisMsgs = new List<string>(MsiErrorInfoInstance.MsisMessages);
                                tmpUnknownMsgs = new List<string>(MsiErrorInfoInstance.UnknownMessages);
                            }
                            // The messages are cleared whether or not they were copied above. If
                            // no error message was present, the tmp lists keep the contents of the
                            // block before.
                            MsiErrorInfoInstance.UnknownMessages.Clear();
                            MsiErrorInfoInstance.MsisMessages.Clear();
                            MsiErrorInfoInstance.ErrorCode = "";
                        }
                        else if (!isMsiactionstarted && !isErrorinUnknownMsg && line.Contains(LocalTokens.msiservertoken) && line.Contains(": " + LocalTokens.msiexecutingoptoken + ": ")
                            && !line.Contains("Header(") && !line.Contains("DialogInfo(") && !line.Contains("RollbackInfo(") && !line.Contains("End("))
                        {
                            if (line.Contains("CustomActionSchedule(") && line.Contains(action1603) && line.Contains("Target="))
                            {
                                MsiErrorInfoInstance.Operation = !line.Contains(LocalTokens.msicustomactiondatatoken) ? Util.FindToken(line, "Target=", ",)") : Util.FindToken(line, "Target=", "," + LocalTokens.msicustomactiondatatoken);
                            }
                            else
                            {
                                // The Operation is the op name up to its "(". For example, an op
                                // written as "FileCopy(SourceName=..." gives "FileCopy", which
                                // only matches an actions key if some action used that name.
                                MsiErrorInfoInstance.Operation = Util.FindToken(line, LocalTokens.msiexecutingoptoken + ": ", "(");
                            }

                            string timeStampToken = Util.FindToken(line, ") [", "]:");
                            MsiErrorInfoInstance.ActionStartTime = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);
                            MsiErrorInfoInstance.ErrorCode = "";
                        }
                        else if (!isErrorinUnknownMsg && !isMainThreadReturned && line.Contains(LocalTokens.msinotetoken) && !line.Contains(LocalTokens.msinotetoken + " 2265") && !line.Contains(LocalTokens.msinotetoken + " 2205") && !line.Contains(LocalTokens.msinotetoken + " 2228") && !line.Contains(LocalTokens.msiinstallerrollbacktoken) && !line.Contains(LocalTokens.msiselectactiontoken))
                        {
                            MsiErrorInfoInstance.ErrorCode = Util.FindToken(line, LocalTokens.msinotetoken + " ", " ");
                            MsiErrorInfoInstance.UnknownMessages.Clear();
                        }
                        else
                        {
                            // Lines that reach here are kept as unknown messages before any
                            // product error, as long as they have neither the server token nor the
                            // return-value token. Each one is then checked for a returned error
                            // code of the candidate custom action.
                            if (!isMsiactionstarted && !line.Contains(LocalTokens.msiservertoken) && !line.Contains(LocalTokens.returnValue))
                            {
                                MsiErrorInfoInstance.UnknownMessages.Add(line);
                                string strActionReturnCode = LocalTokens.msicustomactiontoken + " " + action1603;
                                string strReturnCode = " " + LocalTokens.msireturnedactualerrorcodetoken + " ";
                                // Matches "<custom action> <candidate> <returned code> N <note2>"
                                // and takes N. The continue skips the remaining checks for this
                                // line, whichever branch runs.
                                if (line.Contains(strActionReturnCode) && line.Contains(strReturnCode) && line.Contains(LocalTokens.msinote2token))
                                {
                                    string tmpErrCode = Util.FindToken(line, strReturnCode, LocalTokens.msinote2token);
                                    //There have been instances where when the return code is 1603, the message says returned 1603. It is preferred to choose the other error, but if that is not present then we decide to choose 1603. 
                                    if (tmpErrCode == "1603" && !string.IsNullOrEmpty(MsiErrorInfoInstance.ErrorCode))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        MsiErrorInfoInstance.ErrorCode = Util.FindToken(line, strReturnCode, LocalTokens.msinote2token);
                                    }
                                    continue;
                                }
                                else if (line.ToUpper(CultureInfo.CurrentCulture).Contains(LocalTokens.msierrortoken) || line.ToUpper(CultureInfo.CurrentCulture).Contains("ERROR") && Util.FindErrorCode(line) != "1603" )
                                {
                                    MsiErrorInfoInstance.ErrorCode = Util.FindErrorCode(line);
                                    continue;
                                }
                            }
                            // Server lines other than progress totals, notes, DisableRollback
                            // policy lines and return-value lines are tested for product messages,
                            // in either the localized or the English "Product" form.
                            if (line.Contains(LocalTokens.msiservertoken) && !line.Contains("ProgressTotal(Total") && !line.Contains(": Note: ") && !line.Contains("User policy value 'DisableRollback'") && !line.Contains("Machine policy value 'DisableRollback'") && !line.Contains(LocalTokens.returnValue))
                            {
                                if (line.Contains(": " + LocalTokens.product + ": ") || line.Contains(": Product: "))
                                {
                                    if (line.Contains("-- " + LocalTokens.error2))
                                    {
                                        // The error code runs from "-- <error2> " to the next
                                        // period. Setting isMsiactionstarted stops execution-op
                                        // tracking and unknown-message collection, and it turns on
                                        // the rollback check for the rest of the scan.
                                        MsiErrorInfoInstance.ErrorCode = Util.FindToken(line, "-- " + LocalTokens.error2 + " ", ".");
                                        isMsiactionstarted = true;
                                        #region Read Line Get Action name of the failing action
                                        if (line.Contains(LocalTokens.msicontactvendoractiontoken))
                                        {
                                            // When the product error names a contact-vendor
                                            // action, that name replaces the candidate, and the
                                            // line's timestamp becomes the action start time.
                                            action1603 = Util.FindToken(line, LocalTokens.msicontactvendoractiontoken, ",");
                                            string timeStampToken = Util.FindToken(line, ") [", "]:");
                                            MsiErrorInfoInstance.ActionStartTime = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);
                                        }
                                        #endregion

                                        #region Read Line Get Operation Executed
                                        if (line.Contains("command: "))
                                        {
                                            // "command: " takes the rest of the line as the
                                            // operation, with trailing spaces removed. Otherwise,
                                            // the operation entry token supplies the text up to
                                            // the next comma.
                                            MsiErrorInfoInstance.Operation = Util.FindToken(line, "command: ", null).TrimEnd();

                                        }
                                        else if (line.Contains(LocalTokens.operationentrytoken))
                                        {
                                            MsiErrorInfoInstance.Operation = Util.FindToken(line, LocalTokens.operationentrytoken, ",");
                                        }
                                        #endregion

                                    }
                                    // Keeps the text after "]: ". If that marker is missing,
                                    // IndexOf gives -1, and Substring(2) drops only the first two
                                    // characters.
                                    MsiErrorInfoInstance.MsisMessages.Add(line.Substring(line.IndexOf("]: ", StringComparison.CurrentCulture) + 3));
                                    continue;
                                }
                            }
                            // Before any product error, while a candidate action exists, a line
                            // containing a space plus the error token is kept as a product message
                            // instead of being checked further.
                            if (!isMsiactionstarted && !string.IsNullOrEmpty(action1603) && line.ToUpper(CultureInfo.CurrentCulture).Contains(" " + LocalTokens.msierrortoken))
                            {
                                MsiErrorInfoInstance.MsisMessages.Add(line.Substring(line.IndexOf("]: ", StringComparison.CurrentCulture) + 3));
                                continue;
                            }
                            else if (!string.IsNullOrEmpty(action1603) && line.Contains(action1603) && line.Contains("returned actual error code 1603 but will be translated to success due to continue marking"))
                            {
                                action1603 = "";
                                tmpMsisMsgs = new List<string>(MsiErrorInfoInstance.MsisMessages);
                                tmpUnknownMsgs = new List<string>(MsiErrorInfoInstance.UnknownMessages);
                                MsiErrorInfoInstance.UnknownMessages.Clear();
                                MsiErrorInfoInstance.MsisMessages.Clear();
                                MsiErrorInfoInstance.ErrorCode = "";
                                MsiErrorInfoInstance.Operation = "";
                                MsiErrorInfoInstance.ActionData = "";
                            }

                            // The return-value-3 marker ends the main scan. With no candidate, the
                            // action name comes from between ": " and ". " on this line. Otherwise
                            // the following line is read here and checked for a debug error that
                            // names the executing action, and the loop's own ReadLine then reads
                            // the line after it.
                            if (line.Contains(LocalTokens.returnValue + " 3" + LocalTokens.stoptokennospace) || line.Contains(LocalTokens.returnValue + "\u00A0" + ": 3" + LocalTokens.stoptokennospace) || line.Contains(LocalTokens.returnValue + ": 3" + LocalTokens.stoptokennospace))
                            {
                                isMainThreadReturned = true;
                                if (string.IsNullOrEmpty(action1603))
                                {
                                    action1603 = Util.FindToken(line, ": ", ". ");
                                    string timeStampToken = Util.FindToken(line, ") [", "]:");
                                    MsiErrorInfoInstance.ActionStartTime = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);
                                }
                                else
                                {
                                    line = logReader.ReadLine();
                                    if (line != null && line.Contains(LocalTokens.msidebugerrortoken + " ") && line.Contains(LocalTokens.msiexecutingactiontoken + " "))
                                    {
                                        // The search runs on the upper-cased line, so it matches
                                        // only if msierrortoken is stored in upper case; the same
                                        // holds for every other upper-case comparison with that
                                        // token.
                                        MsiErrorInfoInstance.ErrorCode = Util.FindToken(line.ToUpper(CultureInfo.CurrentCulture), ": " + LocalTokens.msierrortoken + " ", ": ");
                                        MsiErrorInfoInstance.UnknownMessages.Add(line);
                                    }
                                }
                            }
                            else if (line.Contains(LocalTokens.msiclienttoken) && line.Contains(LocalTokens.msimainenginethreadisreturningtoken + " "))
                            {
                                // The return code is everything after the main-engine-returning
                                // token, with no end marker. The last such line seen wins.
                                MsiInfoInstance.MainEngineReturnCode = Util.FindToken(line, LocalTokens.msimainenginethreadisreturningtoken + " ", null);
                            }
                        }
                        #endregion
                    }
                }
                #region Read the last few lines of Msi log File 
                // The tail loop starts with the line already read after the scan stopped. It keeps
                // updating product details and the return code. Each timestamped line overwrites
                // MsiEndTime, so the last timestamped line in the log sets it.
                while (line != null)
                {
                    if (line.Contains(LocalTokens.productName) && line.Contains(LocalTokens.productVersion))
                    {
                        int productNameIndex = line.IndexOf(LocalTokens.productName, StringComparison.CurrentCulture);
                        string tempToken = line.Substring(productNameIndex + LocalTokens.productName.Length);
                        int colonIndex = tempToken.IndexOf(":", StringComparison.CurrentCulture);
                        int stopIndex = tempToken.IndexOf(LocalTokens.prodstoptoken1, StringComparison.CurrentCulture);
                        MsiInfoInstance.ProductName = tempToken.Substring(colonIndex + 2, stopIndex - colonIndex - 2).Trim();

                        int productVerIndex = tempToken.IndexOf(LocalTokens.productVersion, StringComparison.CurrentCulture);
                        tempToken = tempToken.Substring(productVerIndex + LocalTokens.productVersion.Length);
                        colonIndex = tempToken.IndexOf(":", StringComparison.CurrentCulture);
                        stopIndex = tempToken.IndexOf(LocalTokens.prodstoptoken1, StringComparison.CurrentCulture);
                        MsiInfoInstance.ProductVersion = tempToken.Substring(colonIndex + 2, stopIndex - colonIndex - 2);
                    }
                    if (line.Contains(LocalTokens.msipackageextractedtoken + " "))
                    {
                        MsiInfoInstance.ProductMsi = Util.FindToken(line, LocalTokens.msipackageextractedtoken + " '", "'");
                    }
                    if (line.Contains(LocalTokens.msiclienttoken) && line.Contains(LocalTokens.msimainenginethreadisreturningtoken + " "))
                    {
                        MsiInfoInstance.MainEngineReturnCode = Util.FindToken(line, LocalTokens.msimainenginethreadisreturningtoken + " ", null);
                    }
                    if (line.Contains(") ["))
                    {
                        string timeStampToken = Util.FindToken(line, ") [", "]:");
                        DateTime time = DateTime.Parse(timeStampToken.Substring(0, timeStampToken.LastIndexOf(":", StringComparison.CurrentCulture)), CultureInfo.CurrentCulture);
                        // Only the hour, minute and second come from the log. The date comes from
                        // MsiStartTime and the kind is set to UTC, so a run that passes midnight
                        // gets an end time earlier than its start.
                        MsiInfoInstance.MsiEndTime = new DateTime(MsiInfoInstance.MsiStartTime.Year, MsiInfoInstance.MsiStartTime.Month, MsiInfoInstance.MsiStartTime.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Utc);
                    }
                    line = logReader.ReadLine();
                }
                #endregion
                #endregion
                #region Set Identified Error and Action Info

                // The failing binary is the package path that was seen last, from either the main
                // scan or the tail.
                MsiErrorInfoInstance.FailingBinary = MsiInfoInstance.ProductMsi;
                // When the Operation equals a scheduled target or a recorded action name, that
                // entry supplies the action's name, data and start time.
                if (actions.Count > 0 && MsiErrorInfoInstance.Operation != null)
                {
                    if (actions.ContainsKey(MsiErrorInfoInstance.Operation))
                    {
                        MsiErrorInfoInstance.ActionData = actions[MsiErrorInfoInstance.Operation].ActionData;
                        MsiErrorInfoInstance.Action = actions[MsiErrorInfoInstance.Operation].ActionName;
                        MsiErrorInfoInstance.ActionStartTime = actions[MsiErrorInfoInstance.Operation].ActionStartTime;
                    }
                }

                // Post-processing happens only when the return-value-3 marker was found.
                // Otherwise, only a "0" return code changes the error code.
                if (isMainThreadReturned)
                {
                    string skip1603BlockFilterString = "Unknown";
                    bool skipUnknownMsgFilter = false;
                    // The unknown messages are used to refine a code of "1603" or "Unknown". A
                    // hexadecimal "0X" value after the error token wins and stops the loop.
                    // Otherwise a code other than "1603" or "Unknown" found in the first 25
                    // characters replaces it, and later messages can still change it.
                    foreach (string msg in MsiErrorInfoInstance.UnknownMessages)
                    {
                        if (!skipUnknownMsgFilter)
                        {
                            if (msg.ToUpper(CultureInfo.CurrentCulture).Contains(" " + LocalTokens.msierrortoken + " ") && MsiErrorInfoInstance.ErrorCode == "1603")
                            {
                                string tmpErrMsg = Util.FindToken(msg.ToUpper(CultureInfo.CurrentCulture), " " + LocalTokens.msierrortoken, null);
                                tmpErrMsg = Util.ProcessPaths(tmpErrMsg);
                                if (tmpErrMsg.ToUpper(CultureInfo.CurrentCulture).Contains("0X"))
                                {
                                    MsiErrorInfoInstance.ErrorCode = Util.FindErrorCode(tmpErrMsg);
                                    skipUnknownMsgFilter = true;
                                    break;
                                }
                                // Math.Min keeps shorter text whole; for example, a 10-character
                                // message stays at 10 characters, while a 60-character one is cut
                                // to its first 25.
                                tmpErrMsg = tmpErrMsg.Substring(0, Math.Min(25, tmpErrMsg.Length));
                                skip1603BlockFilterString = Util.FindErrorCode(tmpErrMsg);
                                if (skip1603BlockFilterString != "Unknown" && skip1603BlockFilterString != "1603")
                                {
                                    MsiErrorInfoInstance.ErrorCode = skip1603BlockFilterString;
                                }
                            }
                            else if (msg.ToUpper(CultureInfo.CurrentCulture).Contains(" " + LocalTokens.msierrortoken + " ") && MsiErrorInfoInstance.ErrorCode == "Unknown")
                            {
                                string tmpErrMsg = (Util.FindToken(msg.ToUpper(CultureInfo.CurrentCulture), " " + LocalTokens.msierrortoken + " ", null));
                                tmpErrMsg = Util.ProcessPaths(tmpErrMsg);
                                tmpErrMsg = tmpErrMsg.Substring(0, Math.Min(25, tmpErrMsg.Length));
                                MsiErrorInfoInstance.ErrorCode = Util.FindErrorCode(tmpErrMsg);
                            }
                        }

                        if (string.IsNullOrEmpty(MsiErrorInfoInstance.ErrorCode))
                        {
                            // Inside the loop, this fallback runs after each message, so an empty
                            // code becomes the main engine return code as soon as the first
                            // message is seen.
                            MsiErrorInfoInstance.ErrorCode = MsiInfoInstance.MainEngineReturnCode;
                        }
                    }
                    // The same fallback when there are no unknown messages at all.
                    if (string.IsNullOrEmpty(MsiErrorInfoInstance.ErrorCode))
                    {
                        MsiErrorInfoInstance.ErrorCode = MsiInfoInstance.MainEngineReturnCode;
                    }
                    if (MsiErrorInfoInstance.Operation != null)
                    {
                        // An Operation that matches an actions key gives that entry's name and
                        // time. Otherwise the candidate action1603 and its time are used, which
                        // may be empty and default when no candidate was found.
                        if (actions.ContainsKey(MsiErrorInfoInstance.Operation))
                        {
                            MsiErrorInfoInstance.Action = actions[MsiErrorInfoInstance.Operation].ActionName;
                            MsiErrorInfoInstance.ActionStartTime = actions[MsiErrorInfoInstance.Operation].ActionStartTime;
                        }
                        else
                        {
                            MsiErrorInfoInstance.Action = action1603;
                            MsiErrorInfoInstance.ActionStartTime = action1603Time;
                        }
                    }

                    else
                    {
                        MsiErrorInfoInstance.Action = action1603;
                        MsiErrorInfoInstance.ActionStartTime = action1603Time;
                    }
                    MsiErrorInfoInstance.Action = MsiErrorInfoInstance.Action.Trim();
                    // k counts the messages already visited, so it also indexes the message after
                    // the current one.
                    int k = 0;

                    #region Unknown Messages
                    foreach (string msg in MsiErrorInfoInstance.UnknownMessages)
                    {
                        k++;
                        #region identify action object details
                        // The current object details are seeded into the in/out properties before
                        // each call and copied back after it. A message that matches nothing
                        // leaves the earlier result, and a later match overwrites it.
                        ActionObjectInfoInstance = MsiErrorInfoInstance.ActionObjectInfo;
                        ObjectCategoryInstance = MsiErrorInfoInstance.ActionObjectCategory;
                        IdentifyActionObjectCategory(msg, MsiErrorInfoInstance.ErrorCode, MsiErrorInfoInstance.Action);
                        MsiErrorInfoInstance.ActionObjectInfo = ActionObjectInfoInstance;
                        MsiErrorInfoInstance.ActionObjectCategory = ObjectCategoryInstance;

                        // For a stack trace, the following messages are appended with ";" until
                        // one starts with "---" or contains the end-of-inner-exception marker.
                        // Each appended line drops its first word; for example, "at Foo.Bar()"
                        // adds "Foo.Bar()". A stack trace ends the unknown-message scan.
                        if (MsiErrorInfoInstance.ActionObjectCategory == ObjectCategory.StackTrace && k < MsiErrorInfoInstance.UnknownMessages.Count)
                        {
                            line = MsiErrorInfoInstance.UnknownMessages[k].Trim();
                            while (!line.Contains("End of inner exception stack trace") && !line.StartsWith("---", StringComparison.Ordinal))
                            {
                                if (!line.EndsWith("---", StringComparison.Ordinal))
                                {
                                    MsiErrorInfoInstance.ActionObjectInfo += ";" + line.Substring(line.IndexOf(" ", Math.Min(1, line.Length), StringComparison.CurrentCulture) + 1);
                                    if (k + 1 < MsiErrorInfoInstance.UnknownMessages.Count)
                                    {
                                        line = MsiErrorInfoInstance.UnknownMessages[k + 1].Trim();
                                        k++;
                                        continue;
                                    }
                                }
                                break;
                            }
                            break;
                        }
                        // A registry match also ends this scan. The product messages and the
                        // action data below can still replace the result.
                        if (MsiErrorInfoInstance.ActionObjectCategory == ObjectCategory.Registry)
                        {
                            break;
                        }
                        #endregion
                    }
                    #endregion
                    #region messages
                    // Every product message is classified with no early stop, so the last one that
                    // produces a match decides the category.
                    foreach (string msg in MsiErrorInfoInstance.MsisMessages)
                    {
                        #region identify action object details
                        ActionObjectInfoInstance = MsiErrorInfoInstance.ActionObjectInfo;
                        ObjectCategoryInstance = MsiErrorInfoInstance.ActionObjectCategory;
                        IdentifyActionObjectCategory(msg, MsiErrorInfoInstance.ErrorCode, MsiErrorInfoInstance.Action);
                        MsiErrorInfoInstance.ActionObjectInfo = ActionObjectInfoInstance;
                        MsiErrorInfoInstance.ActionObjectCategory = ObjectCategoryInstance;
                        #endregion
                    }
                    #endregion
                    #region Action Data
                    // The action data is classified last, so a match in it overrides anything
                    // found in the messages.
                    if (!string.IsNullOrEmpty(MsiErrorInfoInstance.ActionData))
                    {
                        #region identify action object details
                        ActionObjectInfoInstance = MsiErrorInfoInstance.ActionObjectInfo;
                        ObjectCategoryInstance = MsiErrorInfoInstance.ActionObjectCategory;
                        IdentifyActionObjectCategory(MsiErrorInfoInstance.ActionData, MsiErrorInfoInstance.ErrorCode, MsiErrorInfoInstance.Action);
                        MsiErrorInfoInstance.ActionObjectInfo = ActionObjectInfoInstance;
                        MsiErrorInfoInstance.ActionObjectCategory = ObjectCategoryInstance;
                        #endregion
                    }

                    // Messages from earlier blocks come first and the final block's messages
                    // follow. The merged lists then replace the ones on the error record.
                    tmpMsisMsgs.AddRange(MsiErrorInfoInstance.MsisMessages);
                    tmpUnknownMsgs.AddRange(MsiErrorInfoInstance.UnknownMessages);
                    MsiErrorInfoInstance.MsisMessages = tmpMsisMsgs;
                    MsiErrorInfoInstance.UnknownMessages = tmpUnknownMsgs;
                    #endregion
                }
                else if (MsiInfoInstance.MainEngineReturnCode == "0")
                {
                    // When no return-value-3 marker was seen and the main engine returned 0, the
                    // run counts as error-free. Any other return code leaves the code from the
                    // scan unchanged.
                    MsiErrorInfoInstance.ErrorCode = "0";
                    Console.WriteLine("No Errors Detected");
                }
                // The reader is always created by this point, so the close always runs once the
                // line scan has started.
                if (logReader != null)
                    logReader.Close();
                #endregion

                #region Check Known Issue DB for Errors
                //Find troubleshooting Conclusion
                if (!string.IsNullOrEmpty(MsiErrorInfoInstance.ErrorCode))
                {
                    // The resolution search runs only for a non-empty code. A stack-trace category
                    // also passes the category and the object text; every other category passes
                    // only the product, code, action and operation.
                    ErrorTroubleshooter errorTS = new ErrorTroubleshooter();
                    if (MsiErrorInfoInstance.ActionObjectCategory == ObjectCategory.StackTrace)
                    {
                        MsiErrorInfo errorInfo = new MsiErrorInfo(MsiInfoInstance.ProductMsi, MsiErrorInfoInstance.ErrorCode, MsiErrorInfoInstance.Action, MsiErrorInfoInstance.Operation, MsiErrorInfoInstance.ActionObjectCategory, MsiErrorInfoInstance.ActionObjectInfo);
                        TroubleshootInfoInstance = errorTS.FindResolution(errorInfo);
                    }
                    else
                    {
                        MsiErrorInfo errorInfo = new MsiErrorInfo(MsiInfoInstance.ProductMsi, MsiErrorInfoInstance.ErrorCode, MsiErrorInfoInstance.Action, MsiErrorInfoInstance.Operation);
                        TroubleshootInfoInstance = errorTS.FindResolution(errorInfo);
                    }
                }

                #endregion
                DateTime tmpTime = MsiErrorInfoInstance.ActionStartTime;
                // Keeps the time of day but takes the date from MsiStartTime and marks it UTC. For
                // example, a parsed 12:34:56 gets the log's start date, and an unset time becomes
                // midnight of that date.
                MsiErrorInfoInstance.ActionStartTime = new DateTime(MsiInfoInstance.MsiStartTime.Year, MsiInfoInstance.MsiStartTime.Month, MsiInfoInstance.MsiStartTime.Day, tmpTime.Hour, tmpTime.Minute, tmpTime.Second, DateTimeKind.Utc);
                // EndTime is set only on runs that reach the end of the analysis. The early
                // returns leave its previous value.
                EndTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Identify Action Object Category
        /// </summary>
        /// <param name="sourceInput">Log Input String</param>
        /// <param name="errorCode">Error Code as per MSI log</param>
        /// <param name="actionName">Action Name as per MSI Log</param>
        public static void IdentifyActionObjectCategory(string sourceInput, string errorCode, string actionName)
        {
            // When called from ProcessMsiLog, this re-enters the lock the caller already holds.
            // Results are returned only through ObjectCategoryInstance and
            // ActionObjectInfoInstance, which are left untouched when nothing matches.
            lock (lockObject)
            {
                // A hive prefix followed by runs of characters other than / : * ? < > " | space '
                // or comma, with backslashes allowed. For example, "key HKLM\Software\Foo, x"
                // matches "HKLM\Software\Foo". Trim('.') then removes leading and trailing dots.
                string regStr = @"(HKLM|HKEY_|HKCU|HKCR|HKU|HKCC)([^\/\:\*\?\<\>""\| ""',]+(\\){0,1})+";
                MatchCollection regmatches = Regex.Matches(sourceInput, regStr);
                //Processing 

                if (regmatches.Count >= 1)
                {
                    ObjectCategoryInstance = ObjectCategory.Registry;
                    ActionObjectInfoInstance = regmatches[0].Value;
                    ActionObjectInfoInstance = ActionObjectInfoInstance.Trim('.');
                    return;
                }
                // The error-specific rules run only when no registry key was found, because a
                // registry match returns first.
                switch (errorCode)
                {
                    case "26402":
                        if (sourceInput.Contains(errorCode))
                        {
                            // The word right after that fixed number, past any whitespace, becomes
                            // the object text. The category is not changed here, so it keeps the
                            // caller's value.
                            regStr = @"(?<=-2147022651)(\s+)([a-zA-Z0-9]+)";

                            regmatches = Regex.Matches(sourceInput, regStr);

                            if (regmatches.Count >= 1)
                            {
                                ActionObjectInfoInstance = regmatches[0].Value.Trim();
                            }
                        }
                        break;
                    case "1721":
                        // Takes letters, dots, quotes, spaces and underscores after "command: ". A
                        // digit, backslash or other character ends the match.
                        regStr = @"(?<=command: )([a-zA-Z.\"" _']+)";

                        regmatches = Regex.Matches(sourceInput, regStr);

                        if (regmatches.Count >= 1)
                        {
                            ObjectCategoryInstance = ObjectCategory.File;
                            ActionObjectInfoInstance = regmatches[0].Value.Trim();
                        }
                        break;
                    case "2753":
                        if (sourceInput.Contains(errorCode))
                        {
                            // Takes the name after "File '" made of letters, digits, underscores
                            // and dots, so the closing quote or any other character ends it.
                            regStr = @"(?<=File ')([a-zA-Z0-9_.]+)";

                            regmatches = Regex.Matches(sourceInput, regStr);

                            if (regmatches.Count >= 1)
                            {
                                ObjectCategoryInstance = ObjectCategory.File;
                                ActionObjectInfoInstance = regmatches[0].Value.Trim();
                            }
                        }
                        break;

                    default:
                        // A " --->" arrow marks an exception. The text after it is kept unless a
                        // Obrotro path is found, and in that case the path is cut at its first
                        // space after the last backslash.
                        if (sourceInput.Contains(" --->"))
                        {
                            // Even when no path is found below, the text after the arrow stays as
                            // the object text, and the category is StackTrace.
                            ObjectCategoryInstance = ObjectCategory.StackTrace;
                            ActionObjectInfoInstance = sourceInput.Substring(sourceInput.IndexOf(" --->", StringComparison.CurrentCulture) + " --->".Length).Trim();

                            regStr = @"(Obrotro\\[^\\\/\:\*\?\<\>""\|]+(\\){0,1})+([^\\\/\:\*\?\<\>""\|""',]+(\\){0,1})+";

                            regmatches = Regex.Matches(sourceInput, regStr);

                            if (regmatches.Count >= 1)
                            {
                                //Update Action Object Specific Details
                                string matchedPath = regmatches[0].Value;
                                // The regex requires a backslash, so lastIndex is never -1. A
                                // space after the last backslash cuts the match; for example, a
                                // match ending in "\Bin\Tool.exe failed" keeps only the part up to
                                // "\Bin\Tool.exe".
                                int lastIndex = matchedPath.LastIndexOf(@"\", StringComparison.CurrentCulture);
                                int stopIndex = matchedPath.IndexOf(" ", lastIndex, StringComparison.CurrentCulture);
                                if (stopIndex > 0)
                                {
                                    ActionObjectInfoInstance = matchedPath.Substring(0, stopIndex);
                                }
                                else
                                {
                                    ActionObjectInfoInstance = matchedPath;
                                }

                                regStr = "([0-9]){1,}(.)([0-9]){1,}(.)([0-9]){1,}(.)([0-9]){1,}";

                                regmatches = Regex.Matches(sourceInput, regStr);

                                if (regmatches.Count >= 1)
                                {
                                    ActionObjectInfoInstance = ActionObjectInfoInstance.Replace(regmatches[0].Value, "X.X.X.X");
                                }
                            }
                            return;
                        }
                        else
                        {
                            // Outside a stack trace, a path that starts with the folder named in
                            // this regex is reported as a File, cut at the first space after its
                            // last backslash.
                            regStr = @"(Obrotro\\[^\\\/\:\*\?\<\>""\|]+(\\){0,1})+([^\\\/\:\*\?\<\>""\|""',]+(\\){0,1})+";

                            regmatches = Regex.Matches(sourceInput, regStr);
                            if (regmatches.Count >= 1)
                            {
                                ObjectCategoryInstance = ObjectCategory.File;
                                string matchedPath = regmatches[0].Value;
                                int lastIndex = matchedPath.LastIndexOf(@"\", StringComparison.CurrentCulture);
                                int stopIndex = matchedPath.IndexOf(" ", lastIndex, StringComparison.CurrentCulture);
                                ActionObjectInfoInstance = stopIndex > 0 ? matchedPath.Substring(0, stopIndex) : matchedPath;
                                return;
                            }
                            string windowsPath = "";
                            // The Windows path is found only so that file names lying inside it
                            // can be skipped below; it is never reported itself.
                            regStr = @"(Windows\\[^\\\/\:\*\?\<\>""\|]+(\\){0,1})+([^\\\/\:\*\?\<\>""\| ""',]+(\\){0,1})+";

                            regmatches = Regex.Matches(sourceInput, regStr);
                            if (regmatches.Count >= 1)
                            {
                                windowsPath = regmatches[0].Value;
                            }
                            // A name made of letters, digits and dots with a 3- or 4-letter
                            // extension, preceded by a quote, pipe, backslash, double quote or
                            // space. For example, " setup.log" gives "setup.log". The matches are
                            // checked in order, and a ".tmp" name ends the search without a
                            // result.
                            regStr = @"(?<=['|\\|""| ])([a-zA-Z0-9.])+(\.)+([a-zA-Z]){3,4}";
                            regmatches = Regex.Matches(sourceInput, regStr);

                            if (regmatches.Count >= 1)
                            {
                                foreach (Match m in regmatches)
                                {
                                    if (m.Value.Contains(".tmp"))
                                    {
                                        return;
                                    }
                                    if (string.IsNullOrEmpty(windowsPath) || !windowsPath.Contains(m.Value))
                                    {
                                        // A name equal to the action name, compared without regard
                                        // to case, is skipped, so the action cannot be reported as
                                        // its own failing file.
                                        if (!m.Value.Equals(actionName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            ObjectCategoryInstance = ObjectCategory.File;
                                            ActionObjectInfoInstance = m.Value;
                                            return;
                                        }
                                    }
                                }
                            }
                            //services
                            regStr = @"(?<=')(\w|\s)+(?=')|(?<='| )([a-zA-Z]+)(svc|Svc|SVC)";

                            regmatches = Regex.Matches(sourceInput, regStr);

                            if (regmatches.Count >= 1)
                            {
                                ObjectCategoryInstance = ObjectCategory.Service;
                                ActionObjectInfoInstance = regmatches[0].Value;
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Generate Analysis Output
        /// </summary>
        /// <param name="input">ConcatenatedOutput</param>
        public static void GenerateAnalysisOutput(string input)
        {
            //Create Reports Folder
            if (!Directory.Exists(Path.Combine(".", "Reports")))
            {
                // The folder is made relative to the current working directory, so the report's
                // location depends on where the process was started.
                Directory.CreateDirectory(Path.Combine(".", "Reports"));
            }
            //Write O/p to file
            File.WriteAllText(Path.Combine(".", "Reports", "MsiLogAnalyerCheckOutput_") + DateTime.Now.ToString("HHmmss", CultureInfo.InvariantCulture) + ".json", input);
        }
    }
}
