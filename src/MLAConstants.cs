using System;
namespace Obrotro.MSILogAnalyzer
{
    public static class MLAConstants
    {
        public static Uri MlaSecureUpdateUrl { get { return new Uri("https://updates.example/supportabilitytools/msiloganalyzer/msiloganalyzerversion.xml"); } }
    }
}
