/*
 * Describes a disposable reader of audiometer data. It has one Read method and settable results.
 * The results are six point collections (Ac, Bc and Ucl for each ear), nullable speech values per
 * ear and binaural, and two validity flags.
 */
using System;
using System.Collections.ObjectModel;
using ProFit.Application.GlobalViews.AudiogramEditor.Accordion;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public interface IAudiometerReader : IDisposable
    {
        ObservableCollection<AudiogramPoint> LeftAcPoints { get; set; }
        ObservableCollection<AudiogramPoint> LeftBcPoints { get; set; }
        ObservableCollection<AudiogramPoint> LeftUclPoints { get; set; }
        ObservableCollection<AudiogramPoint> RightAcPoints { get; set; }
        ObservableCollection<AudiogramPoint> RightBcPoints { get; set; }
        ObservableCollection<AudiogramPoint> RightUclPoints { get; set; }
        /// <summary>
        /// Null marks a speech value with no entry. Srt and Wr percent have a single binaural
        /// value, while Mcl, Ucl and Wr presentation level keep separate binaural left and right
        /// values.
        /// </summary>
        int? SpeechMclLeft { get; set; }
        int? SpeechMclRight { get; set; }
        int? SpeechMclBinauralRight { get; set; }
        int? SpeechMclBinauralLeft { get; set; }
        int? SpeechUclLeft { get; set; }
        int? SpeechUclRight { get; set; }
        int? SpeechUclBinauralRight { get; set; }
        int? SpeechUclBinauralLeft { get; set; }
        int? SpeechSrtLeft { get; set; }
        int? SpeechSrtRight { get; set; }
        int? SpeechSrtBinaural { get; set; }
        int? SpeechWrPercentLeft { get; set; }
        int? SpeechWrPercentRight { get; set; }
        int? SpeechWrPercentBinaural { get; set; }
        int? SpeechWrPresentationLevelLeft { get; set; }
        int? SpeechWrPresentationLevelRight { get; set; }
        int? SpeechWrPresentationLevelBinauralRight { get; set; }
        int? SpeechWrPresentationLevelBinauralLeft { get; set; }

        /// <summary>
        /// Speech and pure-tone results have separate validity flags, so one set can be valid while
        /// the other is not.
        /// </summary>
        bool IsSpeechDataValid { get; set; }
        bool IsPureToneDataValid { get; set; }
        void Read();
    }
}
