/*
 * Holds the bonding material stored for one peer address: the key size, EDIV, random value,
 * authentication and secure-connection flags, and the LTK, IRK and CSRK byte arrays.
 */
using System;

using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;


namespace Zenrovio.DALNOREN.NordicBLE.BLE.SMP
{
	public interface IPeripheralSecretStore : IWireStructure
	{
		IBLEAddr PeerAddress { get; }
		Byte KeySize { get; }
		UInt16 Ediv { get; }
		UInt64 Random { get; }
		Boolean Authenticated { get; }
		Boolean SecureConnection { get; }
		Byte[] LTK { get; }
		Byte[] IRK { get; }
		Byte[] CSRK { get; }
	}
}
