/*
 * Holds one audio locale's ID and the locale strings used for HLS and the media player, behind the
 * IAudioLocale interface.
 */
using ProFit.Helpers.SoundEnvironments.FMOD;

namespace ProFit.Helpers.AudioFilesManagementLogicCore
{
	public class AudioLocale : IAudioLocale
	{
		public AudioLocale(string id, string hlsLocale, string mediaPlayerLocale)
		{
			ID = id;
			HLSLocale = hlsLocale;
			MediaPlayerLocale = mediaPlayerLocale;
		}

		public string ID { get; set; }
		public string HLSLocale { get; set; }
		public string MediaPlayerLocale { get; set; }
	}
}
