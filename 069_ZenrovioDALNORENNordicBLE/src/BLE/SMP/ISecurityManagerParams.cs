/*
 * Settable security manager settings, one byte each: IO capability, OOB flag, bonding, MITM,
 * secure connections, keypress, and the key distribution masks for both sides.
 */
using System;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.SMP
{
	public interface ISecurityManagerParams : IWireStructure
	{
		Byte sm_io_cap { get; set; }
		Byte sm_oob_data_flag { get; set; }
		Byte sm_bonding { get; set; }
		Byte sm_mitm { get; set; }
		Byte sm_sc { get; set; }
		Byte sm_keypress { get; set; }
		Byte sm_our_key_dist { get; set; }
		Byte sm_their_key_dist { get; set; }
	}
}
