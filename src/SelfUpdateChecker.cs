using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Obrotro.MSILogAnalyzer
{
    public class SelfUpdateChecker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="updateCheckUrl">URL of the update check xml file</param>
        /// <param name="versionSchema">XSD schema path</param>
        /// <param name="curVersion">Version of this executable assembly</param>
        public SelfUpdateChecker(string updateCheckUrl, string versionSchema, string curVersion)
        {
            mUpdateCheckUrl = new Uri(updateCheckUrl);
            mVersionSchema = versionSchema;
            mCurrentVersion = curVersion;
            IsUpdateAvailable = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="updateCheckUrl">URL of the update check xml file</param>
        /// <param name="versionSchema">XSD schema path</param>
        /// <param name="curVersion">Version of this executable assembly</param>
        public SelfUpdateChecker(Uri updateCheckUrl, string versionSchema, string curVersion)
        {
            mUpdateCheckUrl = updateCheckUrl;
            mVersionSchema = versionSchema;
            mCurrentVersion = curVersion;
            IsUpdateAvailable = false;
        }

        /// <summary>
        /// Check whether update available.
        /// Exception (usually <see cref="WebException"/>) is thrown if check fails.
        /// </summary>
        /// <returns>Result of the update check operation.</returns>
        public bool CheckForUpdate()
        {
            // Download "release note" xml to a memory stream.
            using (MemoryStream mem = new MemoryStream())
            {
                string redirectUrl;
                XmlFileDownloader.DownloadFile(this.mUpdateCheckUrl, mem, out redirectUrl);

                // A redirect is treated as a failure, and the redirect target is passed up as the
                // exception message.
                if (!string.IsNullOrEmpty(redirectUrl))
                {
                    throw new GenericException(redirectUrl);
                }

                // The stream must be rewound after downloading, or the reader would start at the
                // end and find no XML.
                mem.Seek(0, SeekOrigin.Begin);

                //
                // Validate xml file & Parse release note
                //
                var factory = new XmlStringReaderFactory(mVersionSchema);
                using (var versionXsdReader = factory.Create())
                {
                    XmlReaderSettings tempXmlReaderSettings = new XmlReaderSettings();
                    tempXmlReaderSettings.Schemas.Add(null, versionXsdReader);
                    tempXmlReaderSettings.ValidationType = ValidationType.Schema;

                    // Schema validation happens while the document loads, so an invalid document
                    // throws from XElement.Load.
                    using (XmlReader xmlChecker = XmlReader.Create(mem, tempXmlReaderSettings))
                    {
                        // To close the XmlReader automatically
                        var rootElem = XElement.Load(xmlChecker);

                        // fix version string
                        var latestVersionStr = CtxVersion.ParseVersionString(rootElem.Element(LibConstants.VersionCheckXml.VersionElement).Value);

                        // Both versions must parse. A bad current version string throws here after
                        // the download has already succeeded.
                        LatestVersion = new Version(latestVersionStr);
                        var curVersion = new Version(mCurrentVersion);
                        if (curVersion < LatestVersion)
                        {
                            Console.WriteLine("Update found. Current Version: {0}, Latest Version: {1}", curVersion, latestVersionStr);

                            IsUpdateAvailable = true;
                      
                            // The update URL is only read and checked when a newer version exists,
                            // and a non-https URL throws.
                            UpdateUrl = CommonUtils.ParseUrlString(rootElem.Element(LibConstants.VersionCheckXml.UpdateUrlElement).Value);
                        }
                    }
                }
            }

            return IsUpdateAvailable;
        }

        /// <summary>
        /// URL which contains update info xml file 
        /// </summary>
        private readonly Uri mUpdateCheckUrl;

        /// <summary>
        /// XSD for update info xml file
        /// </summary>
        private readonly string mVersionSchema;

        /// <summary>
        /// Current version of this executable assembly
        /// </summary>
        private readonly string mCurrentVersion;

        #region properties

        /// <summary>
        /// If new version is available
        /// </summary>
        public bool IsUpdateAvailable { get; private set; }

        /// <summary>
        /// URL from which to download the updated version
        /// </summary>
        public string UpdateUrl { get; private set; }

        /// <summary>
        /// Latest version
        /// </summary>
        public System.Version LatestVersion { get; private set; }

        #endregion

    }
}
