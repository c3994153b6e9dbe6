/*
 * Defines the fixed set of named categories a bonded LE audio device can belong to, each one a
 * shared static instance built on the string enumeration base.
 */
namespace PRINOZO.Fitting.Services.LEAudioDevice
{
	using Common.ComponentFramework.Data;

	public class BondedDeviceCategory : StringEnumerationBase<BondedDeviceCategory>
	{
		public static BondedDeviceCategory Empty { get; } = new BondedDeviceCategory("Empty");

		public static BondedDeviceCategory Unclassified { get; } = new BondedDeviceCategory("Unclassified");

		public static BondedDeviceCategory HearingAid { get; } = new BondedDeviceCategory("HearingAid");

		public static BondedDeviceCategory Ios { get; } = new BondedDeviceCategory("Ios");

		public static BondedDeviceCategory Android { get; } = new BondedDeviceCategory("Android");

		public static BondedDeviceCategory Programmer { get; } = new BondedDeviceCategory("Programmer");

		public static BondedDeviceCategory RemoteControl { get; } = new BondedDeviceCategory("RemoteControl");

		public static BondedDeviceCategory TvStreamer { get; } = new BondedDeviceCategory("TvStreamer");

		public static BondedDeviceCategory RemoteMicrophone { get; } = new BondedDeviceCategory("RemoteMicrophone");

		public static BondedDeviceCategory MicrophonePod { get; } = new BondedDeviceCategory("MicrophonePod");

		/// <summary>
		/// This constructor is public so that BondedDevice can rebuild a category from its
		/// serialized name. Any string is accepted, including names outside the list above.
		/// </summary>
		public BondedDeviceCategory(string deviceType)
			: base(deviceType)
		{
		}
	}
}
