/*
 * Holds XML element name constants, grouped under VersionCheckXml, for a version and update URL.
 */
namespace Obrotro.MSILogAnalyzer
{
    internal static class LibConstants
    {
        public static class VersionCheckXml
        {
            public const string VersionElement = "version";
            public const string UpdateUrlElement = "updateUrl";
        }
    }
}
