using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Zenrovio.DALNOREN.NordicBLE.BLE.Discovery;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Central
{
    /// <summary>Interface defining a an object for reperesenting, connecting to, and sending/receiving reqeusts/commands from a BLE dongle device.</summary>
    public interface INordicBLEDongle : IConnectable, IAsyncDisposable
	{
		/// <summary>
		/// Opens the dongle only far enough to read its identity, waiting at most maxWait.
		/// </summary>
		Task OpenForEnumerationAsync(TimeSpan maxWait, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
		string PortName { get; }
		string SerialNumber { get; }
		Version FirmwareVersion { get; }
		string BootloaderVersion { get; }
		IAdvertismentScanner DiscoveryScanner { get; }
		IBLEAddr MACAddress { get; }
		IReadOnlyCollection<Byte> IRK { get; }

		/// <summary>
		/// new hides the same member inherited from IConnectable, so this version takes an optional
		/// token.
		/// </summary>
		new Task<Version> GetDongleFirmwareVersion(System.Threading.CancellationToken token = default(System.Threading.CancellationToken));
		Task<IBLEAddr> GetPublicMACAddress();
		/// <summary>
		/// Both GetPublicMACAddress overloads are exposed; this one hides the inherited member.
		/// </summary>
		new Task<IBLEAddr> GetPublicMACAddress(System.Threading.CancellationToken token);
		Task<String> GetSerialNumberAsync(System.Threading.CancellationToken token = default(System.Threading.CancellationToken));
		Task SetSerialNumberAsync(string serial, System.Threading.CancellationToken token = default(System.Threading.CancellationToken));
		Task SetMACAddress(IBLEAddr address);
		Task SetMACAddress(IBLEAddr address, System.Threading.CancellationToken token);
		Task<ISecurityManagerParams> GetSecurityManagerParams(System.Threading.CancellationToken token);
		Task SetSecurityManagerParams(ISecurityManagerParams smParams, System.Threading.CancellationToken token);
		Task<int> UploadFirmwareAsync(string path);
		Task<(bool available, Version newVersion)> IsEmbeddedFirmwareUpgradeAvailableAsync();
		Task<Boolean> RunEmbeddedFirmwareUpgradeAsync(IProgress<(int percentDone, string state)> statusReporter = null);
		Task ResetDongle(bool preemptAnyRunningCommands = false);
		/// <summary>
		/// Fails once maxWait has passed or the token is cancelled; disconCb gets each later
		/// disconnect, and overrideConnParams replaces the default connection parameters.
		/// </summary>
		Task<IBLEPeripheral> ConnectToPeripheralAsync(IBLEAddr addr, TimeSpan maxWait, System.Threading.CancellationToken token, IProgress<IDisconnectEvent> disconCb = null, IGAPConnectionParameters overrideConnParams=null);
		/// <summary>
		/// Returns a peripheral object for addr without any radio traffic, so it can be connected
		/// later.
		/// </summary>
		IBLEPeripheral CreatePeripheralWithoutConnecting(IBLEAddr addr, IProgress<IDisconnectEvent> disconCb = null, IGAPConnectionParameters overrideConnParams = null);
		Task ClearAllBondKeysAsync();
		Task ClearBondKeysByAddressAsync(IBLEAddr addr);
		/// <summary>
		/// Success is false when no bond keys are stored for the address.
		/// </summary>
		Task<(bool has, IPeripheralSecretStore outKeyStore)> TryGetPeripheralKeysByAddressAsync(IBLEAddr address);
		Task ClearResolvingListAsync();
		/// <summary>
		/// The irk is passed by in reference only to avoid a copy; the entry links address with
		/// that key for address resolution.
		/// </summary>
		Task AddEntryToResolvingListAsync(IBLEAddr address, in ReadOnlyMemory<byte> irk);
		Task RemoveEntryFromResolvingListAsync(IBLEAddr address);
		/// <summary>
		/// Uses the resolving list to map a bonded identity address to the random address a peer
		/// currently uses.
		/// </summary>
		Task<(bool success, IBLEAddr peerAddr)> TryGetPeerRandomAddressFromIdentityAddressAsync(IBLEAddr address);
		Task WritePeerSecretToStoreAsync(IPeripheralSecretStore store);
		Task SetIrkAsync(in ReadOnlyMemory<byte> irk);

		/// <summary>
		/// This is  (or at least may be) a destructive call, which should not be used in production,
		/// unless it is required due to maintenance of the device. Furthermore, the ramifications of using this
		/// API are totally unknown and involved firmware that is not covered by this repository or this library and,
		/// more importantly, is not governed by a live rules engine, bond manager and persistant store for Nordic
		/// Bluetooth dongles.
		/// <para/>
		/// This function should only be used when it is certain that access to peripherals is zero (no connected peripherals; no candidate
		/// peripherals with which to establish initial bonds; no resolving list maintenance). Failure to observe this indicates
		/// will result in the lost of peer keys and a requirment for a bonding to occur for all known peripherals the next time they
		/// connect (regardless of <see cref="ISecurityManagerParams"/> settings on the peripheral).
		/// </summary>
		Task ManuallyEraseAllPersistentStoreRecordsAsync();
	}
}
