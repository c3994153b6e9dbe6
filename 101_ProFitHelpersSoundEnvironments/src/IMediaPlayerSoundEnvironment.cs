/*
 * Contract for a media player: a caller chooses media with SetCurrentMedia, naming either an FMOD
 * event or a sound, then controls play, pause, position and volume and reads duration and waveform
 * data. Dispose is declared directly because the interface does not extend IDisposable.
 */
using ProFit.Framework.WaveForm;
using System;

namespace ProFit.Helpers.SoundEnvironments
{
    public interface IMediaPlayerSoundEnvironment 
    {
        void Dispose();

        bool IsPlaying { get; set; }
        bool IsPaused { get; set; }
        bool IsPlayingOrPaused { get; }

        void SetCurrentMedia(string name, bool isFMODEvent);
        bool EventOrSoundLoaded { get; }

        string CurrentPositionString { get; }
        double CurrentPosition { get; set; }
        double Duration { get; }
        string DurationString { get; }

        int Volume { get; set; }
 
        WFMData GetWaveformDataForFile(string filename);
        WFMData GetCurrentWaveform(string locale);
        WFMData GetCurrentWaveform();
 
        string Locale { get; }

        void ForceStop();

        event EventHandler ForceStopped;
    }
}
