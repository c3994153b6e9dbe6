namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

public static class WindowsOperatingSystemVersionExtensions
{
	private const int Windows10And11MajorVersion = 10;
	private const int Windows10And11MinorVersion = 0;

	/// <summary>
	/// Rules in order: versions above 10.0 are unaffected and below 10 affected; builds above 22631
	/// unaffected, below 22621 affected; builds 22621 and 22631 unaffected only when the revision
	/// is at least 3085.
	/// </summary>
	public static bool MayBeAffectedByUnpairAsyncBug(this WindowsOperatingSystemVersion version)
	{
		if (version.Major > Windows10And11MajorVersion ||
		    version.Major == Windows10And11MajorVersion && version.Minor > Windows10And11MinorVersion)
		{
			return false; // Any future versions should be fixed.
		}

		if (version.Major < Windows10And11MajorVersion)
		{
			return true;
		}

		// This is an interaction of multiple changes. 22621 being the build for Windows 11 22H2 release version launch
		// 22631 being for Windows 11 23H2 release version launch and 22621 being for 22H2 but with the Moment 3 update.
		if (version.Build > 22631)
		{
			// New build numbers should have it fixed.
			return false;
		}

		if (version.Build < 22621)
		{
			// Windows 10 and earlier Windows 11 builds. Affected.
			return true;
		}

		// These are Windows 11 versions.
		if (version.Build == 22631 || version.Build == 22621)
		{
			if (version.UpdateBuildRevision.HasValue)
			{
				// For example, 10.0.22631.3085 returns false, while 10.0.22631.3000 or 10.0.22631
				// without a revision returns true.
				if (version.UpdateBuildRevision.Value >= 3085)
				{
					return false; // If the build move is applied, there will be a Build revision/update build revision
					// supplied.
				}
			}
		}

		// Also reached by builds between 22621 and 22631 other than those two.
		return true; // Affected.
	}

	/// <summary>
	/// Windows 11 still reports 10.0, so it is told apart from Windows 10 by build 22000 or higher.
	/// </summary>
	public static bool GetIsWindows11(this WindowsOperatingSystemVersion version)
	{
		if (version.Major > Windows10And11MajorVersion
		    || version.Major == Windows10And11MajorVersion && version.Minor > Windows10And11MinorVersion)
		{
			return true;
		}

		if (version.Major == Windows10And11MajorVersion && version.Minor == Windows10And11MinorVersion &&
		    version.Build >= 22000)
		{
			return true;
		}

		return false;
	}
}
