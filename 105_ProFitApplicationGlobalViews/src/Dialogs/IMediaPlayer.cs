/*
 * Plays and records media at MediaPath. Volume and input level are bounded by their Min and Max
 * members. Events report changes to the media, duration, current position and input level, and the
 * end of a recording.
 */
using System;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public interface IMediaPlayer
    {
        event EventHandler MediaChanged;
        event EventHandler RecordingComplete;

        void Play();
        void Record(string path);
        void Stop();
        void Pause();
        bool CanPlay(string path, bool includeContentTest);

        string MediaPath { get; set; }

        int VolumeMin { get; }
        int VolumeMax { get; }
        int Volume { get; set; }

        int InputLevelMin { get; }
        int InputLevelMax { get; }
        int InputLevel { get; set; }
        event EventHandler InputLevelChanged;

        TimeSpan Duration { get; }
        event EventHandler DurationChanged;

        TimeSpan CurrentPosition { get; set; }
        event EventHandler CurrentPositionChanged;

        bool IsAudioRecordingEnabled();
    }
}
