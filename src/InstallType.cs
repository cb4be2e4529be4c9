/*
 * Kinds of installation operation; Install, listed first, is the zero default.
 */
namespace Obrotro.MSILogAnalyzer
{
    public enum InstallType
    {
        Install,
        Upgrade,
        Remove
    }
}
