/*
 * Modes for opening the programmer; OpenAsync defaults to ProductionNibelung2Mode.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2.Enums;

public enum NoahlinkWireless2Mode
{
	LegacyNibelung1BackwardsCompatibilityMode,
	ProductionNibelung2Mode
};
