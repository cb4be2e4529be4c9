/*
 * Builds the update-check address from the MlaSecureUpdateUrl app setting, using a built-in
 * default when that setting is absent.
 */
using System;
using System.Configuration;
namespace Obrotro.MSILogAnalyzer
{
    public static class MLAConstants
    {
        public static Uri MlaSecureUpdateUrl { get { return new Uri(ConfigurationManager.AppSettings["MlaSecureUpdateUrl"] ?? "https://updates.example/supportabilitytools/msiloganalyzer/msiloganalyzerversion.xml"); } }
    }
}
