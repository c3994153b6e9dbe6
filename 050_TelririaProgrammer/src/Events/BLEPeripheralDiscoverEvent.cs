using System;
using System.Collections.Generic;

namespace Telriria.Programmer.Events
{
	/// <summary>
	/// Event launched every time a new peripheral is discovered that matches the parameters set when the <see cref="M:Telriria.Programmer.BLECentralManager.Scan" /> function was issued. 
	/// </summary>
	public class BLEPeripheralDiscoverEvent : EventArgs
	{
		/// <summary>
		/// The newly discovered peripheral.
		/// </summary>
		public IBLEPeripheral Peripheral { get; }

		/// <summary>
		/// Additional and provider specific advertisment data.
		/// </summary>
		public IDictionary<string, byte[]> AdvertisementData { get; }

		/// <summary>
		/// Whether the discovered peripheral supports connection or not.
		/// </summary>
		public bool IsConnectable { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BLEPeripheralDiscoverEvent"/> class.
		/// </summary>
		/// <param name="peripheral">Peripheral.</param>
		/// <param name="advertisementData">Advertisement data.</param>
		/// <param name="isConnectable">If set to <c>true</c> is connectable.</param>
		public BLEPeripheralDiscoverEvent(IBLEPeripheral peripheral, IDictionary<string, byte[]> advertisementData, bool isConnectable)
		{
			// Both arguments are required; ToString reads Peripheral.Name and AdvertisementData
			// without further null checks.
			Peripheral = peripheral ?? throw new ArgumentNullException(nameof(peripheral));
			AdvertisementData = advertisementData ?? throw new ArgumentNullException(nameof(advertisementData));
			IsConnectable = isConnectable;
		}
		
		/// <summary>
		/// Return a string with basic info about the peripheral discovered
		/// </summary>
		/// <returns>A string detailing the basic info of the peripheral</returns>
		public override string ToString()
		{
			// Name must be non-null; an empty name is shown as "NoName".
			return $"[Peripheral name: {(Peripheral.Name.Length != 0 ? Peripheral.Name : "NoName")}; UUID: {Peripheral.UUID}; Connectable: {IsConnectable}; Advertisement: {AdvertisementData.PrintDictionary()}]";
		}
	}
}
