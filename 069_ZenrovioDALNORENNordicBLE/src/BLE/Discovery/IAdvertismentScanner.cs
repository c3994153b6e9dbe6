/*
 * Declares the contracts for advertisement scanning. A scanner runs for a given duration with
 * wire-encoded discovery parameters and returns the reports it received, grouped by advertiser
 * address. Each report carries the addresses, the PDU type, a timestamp, the raw data, the RSSI
 * and an extended flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;

using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Discovery
{
	public interface IAdvertismentScanner  : IDisposable
	{
		/// <summary>
		/// The results are a dictionary keyed by IBLEAddr, so grouping depends on that type's
		/// equality, and each address maps to its list of reports.
		/// </summary>
		Task<IReadOnlyDictionary<IBLEAddr, IReadOnlyList<IPeriphDiscoveryScan>>> ScanAndReturnAdvertisements(System.Threading.CancellationToken token, TimeSpan duration, IGAPDiscoveryParams discoveryParams, Boolean useExtendedScanApiIfSupported, IProgress<IPeriphDiscoveryScan> progress = null);
	}

	public interface IGAPDiscoveryParams : IWireStructure
	{
		UInt16 ITLvl { get; }
		UInt16 Window { get; }
		Byte FilterPolicy { get; }
		Boolean Limited { get; }
		Boolean Passive { get; }
		Boolean FilterDuplicates { get; }
	}

	public interface IPeriphDiscoveryScan
	{
		IBLEAddr Address { get; }
		IBLEAddr DirectedAddress { get; }
		AdvertisingPDUType AdvertiseType { get; }
		DateTimeOffset ReceivedTimestamp { get; }
		IReadOnlyList<Byte> AdvertisingData { get; }
		SByte RSSI { get; }
		Boolean IsExtendedAdvertisement { get; }
	}
}
