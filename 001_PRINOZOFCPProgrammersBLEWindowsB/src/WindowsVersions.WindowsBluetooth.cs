/*
 * Holds Windows version constants as OS-platform attribute strings and a numeric minimum build
 * number.
 */
namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
	internal static class WindowsVersions
	{
		public const string SupportedOSPlatformAttributeString = "windows10.0.16299.0";
		public const string Windows11SupportedOSPlatformAttributeString = "windows10.0.22000.0";
		/// <summary>
		/// Equals the build component of SupportedOSPlatformAttributeString.
		/// </summary>
		public const int MinimumRequiredWindowsBuildVersion = 16299;
	}
}
