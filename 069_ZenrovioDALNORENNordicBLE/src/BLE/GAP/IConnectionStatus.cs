/*
 * Describes a connection's status as a wire structure. It combines a status code and a handle with
 * the security state and with both an advertising address and an identity address.
 */
#region Using Directives

using System;
using System.Net.NetworkInformation;
using static Zenrovio.DALNOREN.NordicBLE.Communication.GAPStates;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
	public interface IConnectionStatus : IWireStructure
	{
		UInt16 ConnStatus { get; }
		UInt16 ConnHandle { get; }
		IGAPSecurityState SecurityState { get; }
		IBLEAddr AdvertisingAddress { get; }
		IBLEAddr IdentityAddress { get; }
	}
}
