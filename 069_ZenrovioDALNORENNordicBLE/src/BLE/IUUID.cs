/*
 * Represents a BLE UUID that can be ordered, compared for equality and serialized. It exposes its
 * type, its raw bytes and views of it as a 16-bit, 32-bit or 128-bit key.
 */
using System;
using System.Buffers.Binary;
using System.Runtime;
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

using static System.Buffers.Binary.BinaryPrimitives;
namespace Zenrovio.DALNOREN.NordicBLE.BLE
{
	public interface IUUID : IWireStructure, IComparable<IUUID>, IEquatable<IUUID>
    {
		UUIDType ValType { get; }
        ReadOnlySpan<byte> Value { get; }
        UInt16 As16BitKey { get; }
        UInt32 As32BitKey { get; }
        ReadOnlySpan<byte> As128BitKey { get; }
        
	}
}
