/*
 * Implements IAudiometerReader without returning any data.
 * ReadAudiometerOverlayViewModel.ReadAudiometer calls Read inside a using block and then checks
 * the two validity flags; because Read sets both flags to false, that method runs its failed
 * action and returns Failed.
 */
using System;
using System.Collections.ObjectModel;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// Stand-in for the reader of the Inventis audiometer, a device that can't be had here (see the
    /// README): no audiometer answers, so Read leaves every collection empty, every speech value
    /// null and both validity flags false, and the editor shows its read-failed message.
    /// </summary>
    public class InventisAudiometerReader : IAudiometerReader
    {
        /// <summary>
        /// The six point collections start empty, and nothing here adds to them. Their setters let
        /// a caller swap in other collections.
        /// </summary>
        public ObservableCollection<AudiogramPoint> LeftAcPoints { get; set; } = new ObservableCollection<AudiogramPoint>();
        public ObservableCollection<AudiogramPoint> LeftBcPoints { get; set; } = new ObservableCollection<AudiogramPoint>();
        public ObservableCollection<AudiogramPoint> LeftUclPoints { get; set; } = new ObservableCollection<AudiogramPoint>();
        public ObservableCollection<AudiogramPoint> RightAcPoints { get; set; } = new ObservableCollection<AudiogramPoint>();
        public ObservableCollection<AudiogramPoint> RightBcPoints { get; set; } = new ObservableCollection<AudiogramPoint>();
        public ObservableCollection<AudiogramPoint> RightUclPoints { get; set; } = new ObservableCollection<AudiogramPoint>();
        /// <summary>
        /// The speech values are nullable and stay null, since no member here assigns them.
        /// </summary>
        public int? SpeechMclLeft { get; set; }
        public int? SpeechMclRight { get; set; }
        public int? SpeechMclBinauralRight { get; set; }
        public int? SpeechMclBinauralLeft { get; set; }
        public int? SpeechUclLeft { get; set; }
        public int? SpeechUclRight { get; set; }
        public int? SpeechUclBinauralRight { get; set; }
        public int? SpeechUclBinauralLeft { get; set; }
        public int? SpeechSrtLeft { get; set; }
        public int? SpeechSrtRight { get; set; }
        public int? SpeechSrtBinaural { get; set; }
        public int? SpeechWrPercentLeft { get; set; }
        public int? SpeechWrPercentRight { get; set; }
        public int? SpeechWrPercentBinaural { get; set; }
        public int? SpeechWrPresentationLevelLeft { get; set; }
        public int? SpeechWrPresentationLevelRight { get; set; }
        public int? SpeechWrPresentationLevelBinauralRight { get; set; }
        public int? SpeechWrPresentationLevelBinauralLeft { get; set; }
        /// <summary>
        /// ReadAudiometer treats the read as a success when either of these flags is true.
        /// </summary>
        public bool IsSpeechDataValid { get; set; }
        public bool IsPureToneDataValid { get; set; }

        public void Read()
        {
            // Read sets both flags to false even if a caller set them earlier, so every read
            // reports no data.
            IsPureToneDataValid = false;
            IsSpeechDataValid = false;
        }

        /// <summary>
        /// Dispose does nothing, so the flags can still be read after the using block disposes the
        /// reader.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
