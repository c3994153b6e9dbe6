/*
 * Holds a Windows version's parts; only major, minor and build are required.
 */
namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

public record WindowsOperatingSystemVersion
(
	uint Major,
	uint Minor,
	uint Build,
	uint? UpdateBuildRevision = null,
	ushort ServicePackMajor = default,
	ushort ServicePackMinor = default
);
