using ProFit.Framework.WaveForm;

namespace FMODWrapper
{
    /// <summary>
    /// Something the media player plays: an FMOD event or a sound loaded from a file
    /// </summary>
    public interface IFMODPlayable
    {
        void Start();

        void Stop();

        bool IsPlaying { get; }

        bool Paused { get; set; }

        float Volume { get; set; }

        /// <summary>
        /// Playback position in milliseconds
        /// </summary>
        int Position { get; set; }

        /// <summary>
        /// Duration in milliseconds
        /// </summary>
        int Duration { get; }

        void Set3DAttributes(float x, float y, float z);

        WFMData GetWaveformData(string exeFolder);

        WFMData GetWaveformData(string exeFolder, string locale);
    }
}
