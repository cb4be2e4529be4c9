using System;
using System.Text.RegularExpressions;

namespace Obrotro.MSILogAnalyzer
{
    public class CtxVersionComparer : System.Collections.Generic.IEqualityComparer<System.Version>
    {
        #region GetHashCode and Equals

        public bool Equals(Version x, Version y)
        {
            if (x == null && y != null)
            {
                return false;
            }

            if (x != null && y == null)
            {
                return false;
            }

            // This uses the Version equality operator, so two nulls return true here before any
            // members are read.
            if (x == y)
            {
                return true;
            }

            if (x.Major == y.Major && x.Minor == y.Minor)
            {
                if (x.Build == -1)
                {
                    return true;
                }

                if (x.Build != y.Build)
                {
                    return false;
                }

                if (x.Revision == -1)
                {
                    return true;
                }

                if (x.Revision == y.Revision)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The hash uses only Major and Minor, since an omitted Build or Revision matches any value,
        /// so versions that Equals treats as equal hash alike.
        /// </summary>
        public int GetHashCode(Version version)
        {
            return version.Major ^ (version.Minor << 16);
        }

        #endregion
    }

    /// <summary>
    /// Extended utilities of <see cref='System.Version'/> type.
    /// </summary>
    public static class CtxVersion
    {
        /// <summary>
        /// Validate version string in form of Major.Minor[.Build[.Revision]].
        /// Example valid version string: "1.2", "1.0.3000.1234"
        /// </summary>
        /// <param name="versionStr">The version string to validate</param>
        /// <returns>True if version string is a valid, false otherwise</returns>
        public static bool Validate(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
            {
                return false;
            }

            try
            {
                var version = new System.Version(versionStr);
                return true;
            }
            catch (FormatException)
            {
                // ignore FormatException
            }
            catch
            {
                // ignore all other exceptions
            }

            return false;
        }

        /// <summary>
        /// Parse a free-format version string (eg. with spaces, tabs and new-lines) to a strict-format version string
        /// For example: "   \t1.0.3000.1234\r\n    " is parsed to "1.0.3000.1234"
        /// </summary>
        /// <param name="versionStr">The version string to parse</param>
        /// <returns>Parsed strict-format version string</returns>
        public static string ParseVersionString(string versionStr)
        {
            if (string.IsNullOrEmpty(versionStr))
            {
                return versionStr;
            }

            // Group 1 holds the version without the surrounding whitespace.
            Regex rx = new Regex(@"^\s*([0-9]+(?:\.[0-9]+){1,3})\s*$");
            MatchCollection mc = rx.Matches(versionStr);
            if (mc.Count == 1)
            {
                Match m = mc[0];
                if (m.Success && m.Captures.Count == 1)
                {
                    return m.Groups[1].Value;
                }
            }

            throw new ArgumentException("Bad Argument: " + versionStr);
        }

        /// <summary>
        /// Parses a version string into an instance of <see cref="System.Version"/>.
        /// </summary>
        /// <param name="versionStr">The version string in form of Major.Minor[.Build[.Revision]].</param>
        /// <param name="version">When the method returns, contains an instance of <see cref="System.Version"/>.</param>
        /// <returns>True if successfully parsed; False otherwise.</returns>
        public static bool TryParse(string versionStr, out Version version)
        {
            if (Validate(versionStr))
            {
                version = new Version(versionStr);
                return true;
            }
            version = null;
            return false;
        }

        /// <summary>
        /// Convert OS Version string to strict Version instance
        /// </summary>
        /// <param name="osVersion">OSVersion string can be in the following format: 
        /// "Microsoft Windows NT 6.1.7600.0" 
        /// or "Microsoft Windows NT 6.2.9200.0 (未経承認)" 
        /// or "6.3.9600.0" 
        /// </param>
        /// <returns></returns>
        public static Version ConvertOSVersionString(string osVersion)
        {
            Version version = null;
            if (!string.IsNullOrEmpty(osVersion))
            {
                osVersion = osVersion.Trim();

                // case 1: is extracted from registry, eg: 
                // "Microsoft Windows NT 6.1.7600.0" or "Microsoft Windows NT 6.2.9200.0 (未経承認)"  
                if (osVersion.StartsWith("Microsoft Windows NT ", StringComparison.OrdinalIgnoreCase))
                {
                    int phraseLength = "Microsoft Windows NT ".Length;
                    var versionstr = osVersion.Substring(phraseLength);

					// sometimes, OS Version string may contain non-standard characters.
					// we get rid of those characters
					versionstr = versionstr.Trim();
                    // Only the text before the first space is parsed, so any suffix after the
                    // version number is ignored.
                    var spaceIndex = versionstr.IndexOf(' ') == -1 ? versionstr.Length : versionstr.IndexOf(' ');

                    TryParse(versionstr.Substring(0, spaceIndex), out version);
                }
                // case 2, from log, where the format is purely "Major.Minor.Build.Revision", eg: "6.3.9600.0"
                else
                {
                    TryParse(osVersion, out version);
                }
                
            }
            return version;
        }
    }
}
