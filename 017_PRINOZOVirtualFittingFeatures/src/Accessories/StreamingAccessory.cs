namespace PRINOZO.VirtualFitting.Features.Accessories
{
	/// <summary>
	/// 0 - Do Not Connect
	/// 1 - Unknown
	/// 2 - Multi Function Accessory
	/// 3 - Mini Remote Mic
	/// 4 - TV Streamer
	/// 5 - Nuance Table Mic
	/// </summary>
	public enum StreamingAccessory
	{
		/// <summary>
		/// Value 0, shown as "Do Not Connect" in the summary above, not as an absent accessory.
		/// </summary>
		None,
		/// <summary>
		/// Value 1. The numeric order must match the summary list, so new members go at the end.
		/// </summary>
		Unknown,
		MultiFunctionAccessory,
		MiniRemoteMic,
		TVStreamer,
		NuanceTableMic,

		// 065: Empty is None; the accessories the device details name
		Empty = None,
		RemoteSpeechEnhancer = 6,
		RemoteSpeechEnhancerCharger,
		TVStreaminChargerDock,
		VirtualLinkAccessory,

		// 096 wireless configuration: the phone slot the accessory views name
		Phone,
	}
}
