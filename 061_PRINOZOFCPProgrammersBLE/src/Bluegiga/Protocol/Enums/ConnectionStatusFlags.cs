using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums
{
	/// <summary>
	/// Bit flags, so several states can be combined in one byte, for example Connected | Encrypted
	/// gives 0b_0000_0011.
	/// </summary>
	[Flags]
	public enum ConnectionStatusFlags : byte
	{
		/// <summary>
		/// Indicates that a connection is currently open between the 
		/// local device and a remote device.
		/// </summary>
		Connected              = 0b_0000_0001,

		/// <summary>
		/// Connection is currently encrypted.
		/// </summary>
		Encrypted          = 0b_0000_0010,

		/// <summary>
		/// Indicates the connection in question is a new connection.
		/// </summary>
		ConnectionCompleted  = 0b_0000_0100,

		/// <summary>
		/// Set when the connection's parameters have been changed.
		/// </summary>
		ParametersChanged = 0b_0000_1000,
	}
}
