/*
 * Checks whether a firmware configuration version can stand in for another: platform, platform
 * version, firmware and fitting breaking version must match, and the fitting compatible version
 * must be at least the other's.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public static class FirmwareConfigurationVersionExtensions
	{
		public static Boolean GetIsFirmwareConfigurationFittingCompatibleWith(this FirmwareConfigurationVersion version, FirmwareConfigurationVersion other)
		{
			// Only the receiver is checked; other may be null.
			version.ThrowIfNull("version");

			return version.PlatformID == other?.PlatformID &&
				version.PlatformVersion == other?.PlatformVersion &&
				version.FirmwareID == other?.FirmwareID &&
				version.FittingBreakingVersion == other?.FittingBreakingVersion &&
				version.FittingCompatibleVersion >= other?.FittingCompatibleVersion;
		}
	}
}
