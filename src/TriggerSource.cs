/*
 * Possible trigger sources; Standalone, listed first, is the zero default.
 */
namespace Obrotro.MSILogAnalyzer
{
    public enum TriggerSource
    {
        Standalone,
        MetaInstaller,
        SmartCheck,
        LogTool
    }
}
