using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	public static class ConditionValueExtensions
	{
		/// <summary>
		/// Checks the build type against the <see cref="IFirmwareConditionValue.Id"/>.
		/// </summary>
		/// <param name="condition">The condition to test the build type against</param>
		/// <param name="buildType">The build type to test against the condition.</param>
		/// <returns><c>True</c> if the condition id matches the build type; otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="buildType"/> is not defined in <see cref="FirmwareEncryptionType"/>.
		/// </exception>
		public static bool ConditionValueMatchesBuildType(this ConditionValue condition, FirmwareEncryptionType buildType)
		{
			// Checked first so that an undefined enum value gets ArgumentOutOfRangeException
			// rather than the InvalidOperationException below.
			if (!Enum.IsDefined(typeof(FirmwareEncryptionType), buildType))
			{
				throw new ArgumentOutOfRangeException(nameof(buildType));
			}

			// Encrypted builds match the "production" and "SmurfEol" Ids and unencrypted builds
			// match "development" and "SmurfEolUnlocked", all ignoring case. A null Id throws
			// here.
			if (buildType == FirmwareEncryptionType.Encrypted)
			{
				return condition.Id.Equals("production", StringComparison.OrdinalIgnoreCase) ||
				       condition.Id.Equals("SmurfEol", StringComparison.OrdinalIgnoreCase);
			}
			else if (buildType == FirmwareEncryptionType.Unencrypted)
			{
				return condition.Id.Equals("development", StringComparison.OrdinalIgnoreCase) ||
				       condition.Id.Equals("SmurfEolUnlocked", StringComparison.OrdinalIgnoreCase);
			}
			else
			{
				// Reached by a defined enum member that has no mapping above; a new build type
				// needs its Ids added here.
				throw new InvalidOperationException($"No build type condition value matches are defined for {buildType}");
			}
		}
	}
}
