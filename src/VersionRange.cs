using System;

namespace Obrotro.MSILogAnalyzer
{
	/// <summary>
	/// Version: [major.minor.build.revision] or [major.minor.build]
	/// Version ::= (v1.v2.v3.v4) | (v1.v2.v3)
	/// VRange ::= [V1, V2)
	/// if V1 is empty, lower-bound of this range is infinite
	/// if V2 is empty, high-bound of this range is infinite
	/// If within the range, value of v3 in V1 and V2 can be set to -1 to indicate that v3 is not considered when comparing (same to v4, in V1 and V2)
	/// Note: At least one bound need to be fixed. (the range cannot contain all versions)
	/// </summary>
	public class VersionRange
	{
		/// <summary>
		/// Identify whether this range contains a version
		/// </summary>
		/// <param name="version">the version to check</param>
		/// <returns>True if the range contains the version, valse otherwise</returns>
		public bool Contains(Version version)
		{
			if (version == null)
			{
				return false;
			}

			bool result = false;

			// Both bounds null contains everything, even though the class summary says at least
			// one bound must be set.
			if ((MinVersion == null && MaxVersion == null) ||
			    (MinVersion == null && version < MaxVersion) ||
			    (MaxVersion == null && version >= MinVersion))
			{
				result = true;
			}
			else if ((MinVersion == null && version >= MaxVersion) ||
			         (MaxVersion == null && version < MinVersion))
			{
				result = false;
			}
			else // MinVersion isn't null & MaxVersion isn't null
			{
				// Equal bounds are treated as one exact version matched with the wildcard
				// comparer, instead of an empty half-open range.
				if (MinVersion.Equals(MaxVersion))
				{
					CtxVersionComparer comparer = new CtxVersionComparer();
					result = comparer.Equals(MinVersion, version);
				}
				else
				{
					// if, MinVersion is less than MaxVersion && version is within the range then return true
					if (version >= MinVersion && version < MaxVersion)
					{
						result = true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Identify whether this range contains a version
		/// </summary>
		/// <param name="versionStr">the version to check</param>
		/// <returns>True if the range contains the version, valse otherwise</returns>
		public bool Contains(string versionStr)
		{
			bool result = false;

			if (CtxVersion.Validate(versionStr))
			{
				Version version = new Version(versionStr);
				result = Contains(version);
			}

			return result;
		}

		#region properties

		public System.Version MinVersion { get; private set; }

		public System.Version MaxVersion { get; private set; }

		#endregion

		public VersionRange(string minVersion, string maxVersion)
		{
			// An invalid version string makes the constructor throw. Unlike Contains(string), it
			// does not validate first.
			MinVersion = string.IsNullOrEmpty(minVersion) ? null : new System.Version(minVersion);
			MaxVersion = string.IsNullOrEmpty(maxVersion) ? null : new System.Version(maxVersion);
		}
	}
}
