/*
 * A plain settable holder of five boolean flags; nothing here validates or links them.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	public class PresetInfo
	{
		public bool IsFitting { get; set; }
		public bool IsMobile { get; set; }
		public bool IsAutoStreaming { get; set; }
		public bool IsInputReferredSpeechPlayback { get; set; }
		public bool IsCloudCapable { get; set; }
	}
}
