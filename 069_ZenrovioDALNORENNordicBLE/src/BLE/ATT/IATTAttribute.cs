#region Using Directives

using System;
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.ATT
{
	/// <summary>Implementation of the "ble_gatts_attr" structure (without the "void * pValue" field since that is modified/serialized alongside this implementation, buy the enclosing structure).</summary>
	public interface IATTAttribute : IWireStructure
	{
		/// <summary>gets (or sets, when needed) the attribute handle of this attribute</summary>
		ushort Handle { get; }
		/// <summary>
		/// Offset into the attribute value at which a write starts.
		/// </summary>
		UInt16 Offset { get; }
		/// <summary>
		/// Number of value bytes; always equals the length of Values.
		/// </summary>
		UInt16 ValLen { get; }
		UInt16 Reserved { get; }

		ReadOnlySpan<Byte> Values { get; }
	}
}
