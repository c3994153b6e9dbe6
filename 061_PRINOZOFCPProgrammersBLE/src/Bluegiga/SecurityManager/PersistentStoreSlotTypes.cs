/*
 * Bit flags for persistent store slot kinds; All is its own bit, not SoftwareManaged combined with
 * Reserved.
 */
using System;
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	[Flags]
	public enum PersistentStoreSlotTypes : byte
	{
		None = 0b_0000_0000,
		SoftwareManaged = 0b_0000_0001,
		Reserved = 0b_0000_0010,
		All = 0b_0000_0100,
	}
}
