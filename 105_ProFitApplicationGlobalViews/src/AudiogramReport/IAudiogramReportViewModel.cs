/*
 * Read-only data for an audiogram report. It holds six curves (Ac, Bc and Ucl for each ear), the
 * same nullable speech values that IAudiometerReader carries, and free-text notes.
 */
using ProFit.Application.GlobalViews.AudiogramEditor;

namespace ProFit.Application.GlobalViews.AudiogramReport
{
    public interface IAudiogramReportViewModel
    {
        AudiogramCurve LeftAcCurve { get; }
        AudiogramCurve RightAcCurve { get; }
        AudiogramCurve LeftBcCurve { get; }
        AudiogramCurve RightBcCurve { get; }
        AudiogramCurve LeftUclCurve { get; }
        AudiogramCurve RightUclCurve { get; }

        /// <summary>
        /// Null means the value is absent. Binaural Mcl, Ucl and presentation level come as left
        /// and right pairs, while Srt and Wr percent each have one binaural value.
        /// </summary>
        int? SpeechMclLeft { get; }
        int? SpeechMclRight { get; }
        int? SpeechMclBinauralRight { get; }
        int? SpeechMclBinauralLeft { get; }
        int? SpeechUclRight { get; }
        int? SpeechUclLeft { get; }
        int? SpeechUclBinauralRight { get; }
        int? SpeechUclBinauralLeft { get; }
        int? SpeechSrtLeft { get; }
        int? SpeechSrtRight { get; }
        int? SpeechSrtBinaural { get; }
        int? SpeechWrPercentLeft { get; }
        int? SpeechWrPercentRight { get; }
        int? SpeechWrPercentBinaural { get; }
        int? SpeechWrPresentationLevelLeft { get; }
        int? SpeechWrPresentationLevelRight { get; }
        int? SpeechWrPresentationLevelBinauralRight { get; }
        int? SpeechWrPresentationLevelBinauralLeft { get; }
        string Notes { get; }
    }
}
