/*
 * Names the kinds of broadcast device that BroadcastDevice can carry: an empty marker, an unknown
 * one and one specific TV streamer.
 */
namespace PRINOZO.Fitting.Services.LEAudioDevice
{
	using Common.ComponentFramework.Data;

	public class BroadcastDeviceIdentifier : StringEnumerationBase<BroadcastDeviceIdentifier>
	{
		public BroadcastDeviceIdentifier(string deviceId)
			: base(deviceId)
		{
		}

		public static BroadcastDeviceIdentifier Empty = new BroadcastDeviceIdentifier("Empty");

		public static BroadcastDeviceIdentifier Unknown = new BroadcastDeviceIdentifier("Unknown");

		public static BroadcastDeviceIdentifier ZenrovioTVStreamer = new BroadcastDeviceIdentifier("ZenrovioTVStreamer");
	}
}
