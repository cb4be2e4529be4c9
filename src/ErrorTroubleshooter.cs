/*
 * Maps a known installer failure, identified by package file name, error code, failing action and
 * failing step, to a resolution message and a reference string. The constructor fills a private
 * dictionary once with these known signatures, and FindResolution looks the caller's MsiErrorInfo
 * up in it. A hit returns the stored TroubleshootInfo. A miss falls back to one of two generic
 * answers, chosen only by the package file name. Nothing changes the table after construction, so
 * an instance gives the same answer each time for an equal key.
 */
using System.Collections.Generic;

namespace Obrotro.MSILogAnalyzer.ErrorTroubleshooting
{
    /// <summary>
    /// Class to match existing error signatures with list of error and provide resolutions
    /// </summary>
    internal class ErrorTroubleshooter
    {
        /// <summary>
        /// Keyed lookup from error signature to resolution. The Dictionary is built with the
        /// default comparer, so it finds an entry only when the probe and the stored key agree
        /// under MsiErrorInfo's own Equals and GetHashCode. How that type defines equality, for
        /// example whether it ignores the case of file names or looks at every field, decides which
        /// parsed log entries can match. The field is private and readonly, and is filled only in
        /// the constructor.
        /// </summary>
        private readonly Dictionary<MsiErrorInfo, TroubleshootInfo> errorResolutionTable;

        /// <summary>
        /// Every known signature is loaded here in one collection initializer, and there is no
        /// other way to add signatures. Supporting a new known failure therefore means adding a
        /// line to this initializer, keyed exactly as the parser will build its MsiErrorInfo.
        /// </summary>
        public ErrorTroubleshooter()
        {
            // The collection initializer calls Dictionary.Add once per entry. Two entries whose
            // keys compare equal under MsiErrorInfo's equality make this constructor throw
            // ArgumentException, and no instance is created. Most keys use the four-field
            // constructor: package, error code, action and step. Some leave the step, or both
            // action and step, empty; whether those can match a probe that has them filled depends
            // wholly on MsiErrorInfo's equality. The last group adds a category and a
            // semicolon-separated chain of stack frames as extra key data. The second
            // TroubleshootInfo argument is sometimes a short article identifier and sometimes a
            // full link.
            errorResolutionTable = new Dictionary<MsiErrorInfo, TroubleshootInfo>
            {
                //1920
                {new MsiErrorInfo("VdaMonitorPlugin_x64.msi", "1920", "StartServices", "ServiceControl"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX209255")},
                {new MsiErrorInfo("VdaMonitorPlugin_x86.msi", "1920", "StartServices", "ServiceControl"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX209255")},
                {new MsiErrorInfo("UpsClient_x64.msi", "1920", "StartServices", "ServiceControl"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX209255")},
                {new MsiErrorInfo("UpsClient_x86.msi", "1920", "StartServices", "ServiceControl"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX209255")},
                {new MsiErrorInfo("cdf_x64.msi", "1920", "StartServices", "ServiceControl"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX229052")},
                {new MsiErrorInfo("cdf_x64.msi", "0xc0000409", "RegisterEventManifest", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX248607?CyreNia", "CTX248607")},
                {new MsiErrorInfo("TelemetryServiceInstaller_x64.msi", "0xc0000409", "RegisterEventManifest", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX248607?CyreNia", "CTX248607")},
                {new MsiErrorInfo("TelemetryServiceInstaller_x64.msi", "1923", "InstallServices", "ServiceInstall"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207907?CyreNia", "CTX207907")},
                //1402
                {new MsiErrorInfo("IcaTS_x64.msi", "1402", "WriteRegistryValues", "RegCreateKey"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX215992?CyreNia", "CTX215992") },
                {new MsiErrorInfo("IcaWS_x64.msi", "1402", "WriteRegistryValues", "RegCreateKey"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX215992?CyreNia","CTX215992")},
                {new MsiErrorInfo("IcaWS_x86.msi", "1402", "WriteRegistryValues", "RegCreateKey"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX215992?CyreNia","CTX215992")},
                {new MsiErrorInfo("IcaTS_x64.msi", "1402", "RemoveRegistryValues", "RegRemoveKey"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX215992?CyreNia","CTX215992")},
                {new MsiErrorInfo("IcaTS_x64.msi", "1404", "RemoveRegistryValues", "RegRemoveKey"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX215992?CyreNia","CTX215992")},
                {new MsiErrorInfo("mps.msi", "2769", "UninstallCertificates", "UninstallCertificates"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX131927?CyreNia","CTX131927")},
                {new MsiErrorInfo("IcaTS_x64.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin.RB", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaTS_x86.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin.RB", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaWS_x64.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin.RB", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaWS_x86.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin.RB", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaTS_x64.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaTS_x86.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaWS_x64.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                {new MsiErrorInfo("IcaWS_x86.msi", "0XFFFFFFFF", "CA_InstallWmiPlugin", "CAQuietExec"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX207617?CyreNia","CTX207617")},
                //1911
                {new MsiErrorInfo("IcaTS_x64.msi", "1911", "RegisterTypeLibraries", "TypeLibraryRegister"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX213807?CyreNia","CTX213807")},
                {new MsiErrorInfo("IcaTS_x86.msi", "1911", "RegisterTypeLibraries", "TypeLibraryRegister"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX213807?CyreNia","CTX213807")},
                {new MsiErrorInfo("IcaWS_x64.msi", "1911", "RegisterTypeLibraries", "TypeLibraryRegister"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX213807?CyreNia","CTX213807")},
                {new MsiErrorInfo("IcaWS_x86.msi", "1911", "RegisterTypeLibraries", "TypeLibraryRegister"), new TroubleshootInfo("Refer to https://support.vendor.example/article/CTX213807?CyreNia","CTX213807")},
                {new MsiErrorInfo("personalvDisk_x64.msi", "1722", "CUSTOMACTIONID_ENABLE_APPDISK_LAYER", "-d enabledepartmentallayer"), new TroubleshootInfo("Try excluding Personal vDisk component by following instrutions at http://support.vendor.example/article/CTX140972?CyreNia","CTX209255")},
                {new MsiErrorInfo("personalvDisk_x86.msi", "1722", "CUSTOMACTIONID_ENABLE_APPDISK_LAYER", "-d enabledepartmentallayer"), new TroubleshootInfo("Try excluding Personal vDisk component by following instrutions at http://support.vendor.example/article/CTX140972?CyreNia","CTX209255")},
                {new MsiErrorInfo("profilemgt_x64.msi", "2753", "CA_UnConfigServiceRollBack_Win600", ""), new TroubleshootInfo("The error is caused by an incomplete uninstallation. Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX209255")},
                {new MsiErrorInfo("IcaTS_x64.msi", "2753", "RegisterScService", ""), new TroubleshootInfo("The error is caused by an incomplete uninstallation. Refer to https://support.vendor.example/article/CTX229052?CyreNia","CTX209255")},
                //1603
                {new MsiErrorInfo("profilemgt_x64.msi", "1603", "PublishProduct", "CleanupOnSuccess"), new TroubleshootInfo("This issue is probably fixed in 7.16 XA/XD Release. For previous releases Refer to https://support.vendor.example/article/CTX226859?CyreNia", "CTX226859")},
                {new MsiErrorInfo("profilemgt_x86.msi", "1603", "PublishProduct", "CleanupOnSuccess"), new TroubleshootInfo("This issue is probably fixed in 7.16 XA/XD Release. For previous releases Refer to https://support.vendor.example/article/CTX226859?CyreNia", "CTX226859")},
                //2753 Product cleanup
                {new MsiErrorInfo("profilemgt_x64.msi", "2753", "","" ), new TroubleshootInfo("This error is caused due to some of the registries/files still lying around from a previous deployment operation. Use VDA Clean Up Utility on the VDA machine to do the cleanup. Details at http://support.vendor.example/article/CTX209255?CyreNia","CTX209255")},
                {new MsiErrorInfo("profilemgt_x86.msi", "2753", "","" ), new TroubleshootInfo("This error is caused due to some of the registries/files still lying around from a previous deployment operation. Use VDA Clean Up Utility on the VDA machine to do the cleanup. Details at http://support.vendor.example/article/CTX209255?CyreNia","CTX209255")},
                {new MsiErrorInfo("IcaTS_x64.msi", "2753", "","" ), new TroubleshootInfo("This error is caused due to some of the registries/files still lying around from a previous deployment operation. Use VDA Clean Up Utility on the VDA machine to do the cleanup. Details at http://support.vendor.example/article/CTX209255?CyreNia","CTX209255")},
                {new MsiErrorInfo("IcaTS_x86.msi", "2753", "","" ), new TroubleshootInfo("This error is caused due to some of the registries/files still lying around from a previous deployment operation. Use VDA Clean Up Utility on the VDA machine to do the cleanup. Details at http://support.vendor.example/article/CTX209255?CyreNia","CTX209255")},
                {new MsiErrorInfo("IcaWS_x64.msi", "2753", "","" ), new TroubleshootInfo("This error is caused due to some of the registries/files still lying around from a previous deployment operation. Use VDA Clean Up Utility on the VDA machine to do the cleanup. Details at http://support.vendor.example/article/CTX209255?CyreNia","CTX209255")},
                {new MsiErrorInfo("IcaWS_x86.msi", "2753", "","" ), new TroubleshootInfo("This error is caused due to some of the registries/files still lying around from a previous deployment operation. Use VDA Clean Up Utility on the VDA machine to do the cleanup. Details at http://support.vendor.example/article/CTX209255?CyreNia","CTX209255")},
                //SF Codes
                {new MsiErrorInfo("ObrotroStoreFront-x64.msi", "1603", "SnapshotConfiguration", "SnapshotConfiguration", ObjectCategory.StackTrace, "System.IO.__Error.WinIOError(Int32 errorCode, String maybeFullPath);System.IO.FileStream.Init(String path, FileMode mode, FileAccess access, Int32 rights, Boolean useRights, FileShare share, Int32 bufferSize, FileOptions options, SECURITY_ATTRIBUTES secAttrs, String msgPath, Boolean bFromProxy, Boolean useLongPath, Boolean checkHost)"), new TroubleshootInfo("Refer to https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html","https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html")},
                {new MsiErrorInfo("ObrotroStoreFront-x64.msi", "1603", "ConfigureInstallation", "ConfigureInstallation", ObjectCategory.StackTrace, "Obrotro.DeliveryServices.Xml.Modifier.XmlModifier.DoAddElement(XmlNode sourceRoot, XmlNode instructionNode);Obrotro.DeliveryServices.Xml.Modifier.XmlModifier.Process(XmlDocument sourceXml, XmlDocument instructionXml)"), new TroubleshootInfo("Refer to https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html","https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html")},
                {new MsiErrorInfo("ObrotroStoreFront-x64.msi", "1603", "SnapshotConfiguration", "SnapshotConfiguration", ObjectCategory.StackTrace, "System.IO.__Error.WinIOError(Int32 errorCode, String maybeFullPath);System.IO.File.InternalCopy(String sourceFileName, String destFileName, Boolean overwrite, Boolean checkHost)"), new TroubleshootInfo("Refer to http://support.vendor.example/article/CTX207868?CyreNia", "CTX207868")},
                {new MsiErrorInfo("ObrotroStoreFront-x64.msi", "1603", "SnapshotConfiguration", "SnapshotConfiguration", ObjectCategory.StackTrace, "Obrotro\\Storefront Install\\X.X.X.X\\Framework\\Framework.xml;System.IO.__Error.WinIOError(Int32 errorCode, String maybeFullPath);System.IO.File.InternalCopy(String sourceFileName, String destFileName, Boolean overwrite, Boolean checkHost);Obrotro.DeliveryServices.InstallController.Configuration.VersionData.Create(Version version, String backupPath);Obrotro.DeliveryServices.InstallController.ConfigurationController.CreateVersionSnapshot(Version version);Obrotro.DeliveryServices.InstallControllerCustomAction.CustomActions.SnapshotConfiguration(Session session)"), new TroubleshootInfo("Refer to https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html","https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html")},
                {new MsiErrorInfo("ObrotroStoreFront-x64.msi", "1603", "ConfigureInstallation", "ConfigureInstallation", ObjectCategory.StackTrace, "Obrotro.DeliveryServices.PowerShell.Command.RunnerInterfaces.Exceptions.PowerShellExecutionException: Failed to set process execution policy.;Obrotro.DeliveryServices.PowerShell.Command.Runner.CommandRunnerFactory.SetProcessExecutionPolicy();Obrotro.DeliveryServices.PowerShell.Command.Runner.CommandRunnerFactory.Create(Boolean forceNewRunspace);Obrotro.DeliveryServices.InstallController.CustomTasks.InstanceCreationTasks.ExecuteRequiredPreUpgradePowerShell(Version versionFrom, Version versionTo, IFrameworkVersionController previousController, IFrameworkController newController);Obrotro.DeliveryServices.InstallController.ConfigurationController.ExecuteConfigureInstallation(VersionData versionConfig, Version installingVersion);Obrotro.DeliveryServices.InstallController.ConfigurationController.ConfigureInstallation(Version version);Obrotro.DeliveryServices.InstallControllerCustomAction.CustomActions.ConfigureInstallation(Session session)"), new TroubleshootInfo("Refer to https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html","https://docs.vendor.example/en-us/virtual-apps-desktops/XD-0050.html")}
            };
        }

        /// <summary>
        /// Returns the stored resolution when the signature is known and a generic one otherwise,
        /// so the shown paths never return null. A hit returns the instance held in the table,
        /// shared by every lookup of that key. A miss builds a new TroubleshootInfo on each call.
        /// </summary>
        public TroubleshootInfo FindResolution(MsiErrorInfo eInfo)
        {
            // A null eInfo makes ContainsKey throw ArgumentNullException before the fallback is
            // reached. For example, a probe for cdf_x64.msi, 1920, StartServices, ServiceControl
            // finds its stored entry here only if MsiErrorInfo compares field values and not
            // object references, since the probe is a different object from the key built in the
            // constructor.
            if (errorResolutionTable.ContainsKey(eInfo))
            {
                // The indexer cannot throw KeyNotFoundException here, because ContainsKey has just
                // succeeded and nothing changes the table after construction.
                return errorResolutionTable[eInfo];
            }

            // The StoreFront package gets its own generic article; the comparison ignores case, so
            // "obrotrostorefront-x64.msi" also takes that branch. A null ProductMsi would throw
            // here.
            return (!eInfo.ProductMsi.Equals("ObrotroStoreFront-x64.msi", System.StringComparison.OrdinalIgnoreCase)) ?
                new TroubleshootInfo("To troubleshoot/resolve this issue, refer to https://support.vendor.example/article/CTX226932?CyreNia", "CTX226932") :
               new TroubleshootInfo("To troubleshoot/resolve this issue, refer to https://support.vendor.example/article/CTX201213?CyreNia", "CTX201213");
        }
    }
}
