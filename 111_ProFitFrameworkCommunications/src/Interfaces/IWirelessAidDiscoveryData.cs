using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Communications.DiscoveryData;
using System;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.Interfaces
{
	/// <summary>
	/// Interface for my wireless interface.
	/// </summary>
	public interface IWirelessAidDiscoveryData : IAidDiscoveryData
	{
		/// <summary>
		/// Data taken from the aid's wireless advertisement.
		/// </summary>
		IAdvertisementData AdvertisementData { get;}
		int SessionId { get;}
		double BatteryPercent { get; }
		double BatteryVoltage { get; }
		bool SelfAnnounced { get; }
		double SignalStrength { get; }

		/// <summary>
		/// Reads more aid details over an open BLE connection; call this once the connection is up.
		/// </summary>
		Task LoadHearingAidInfoAsync(IBleDeviceConnection wirelessConnection);

		/// <summary>
		/// This one is special, it handles the async case
		/// </summary>
		/// <param name="discoveryType"></param>
		void LogDiscovery(DiscoveredAidInfoLogger.AidDiscoveryType discoveryType);
		/// <summary>
		/// The refreshed values are reported through BatteryLevelUpdated rather than a return
		/// value.
		/// </summary>
		Task RefreshBatteryLevelAsync();
		event EventHandler BatteryLevelUpdated;
	}
}
