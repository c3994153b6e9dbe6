/*
 * Supplies fixed sample data for the audiogram report so the view can be laid out without a loaded
 * audiogram. The constructor builds one empty curve for each ear and curve type, then gives both
 * air-conduction curves the same four sample points. Every speech value is a constant 40 and the
 * notes are a fixed string. The curve properties are plain auto-properties and the speech and
 * notes properties are getter-only, so nothing here raises change notifications.
 */
using System.Collections.ObjectModel;
using ProFit.Application.GlobalViews.AudiogramEditor;

namespace ProFit.Application.GlobalViews.AudiogramReport
{
    /// <summary>
    /// Implements the same report interface as the runtime view model, so the view can bind to
    /// either one.
    /// </summary>
    public class AudiogramReportDesignTimeViewModel : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel, IAudiogramReportViewModel
    {
        public AudiogramReportDesignTimeViewModel()
        {
            this.LeftAcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Left,       CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AC };
            this.LeftBcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Left,       CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BC };
            this.LeftUclCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Left,      CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL };

            this.RightAcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Right,    CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AC };
            this.RightBcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Right,    CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BC };
            this.RightUclCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Right,   CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL };

            // One collection instance is shared by the left and right air-conduction curves, so a
            // point added to one curve also appears on the other.
            var points = new ObservableCollection<AudiogramPoint>();
            points.Add(new AudiogramPoint() { Frequency = 500, Level = 30 });
            points.Add(new AudiogramPoint() { Frequency = 1000, Level = 40 });
            points.Add(new AudiogramPoint() { Frequency = 2000, Level = 50 });
            points.Add(new AudiogramPoint() { Frequency = 4000, Level = 160 });
            // The bone-conduction and UCL curves get no points here.
            LeftAcCurve.ObservableCurvePoints = points;
            RightAcCurve.ObservableCurvePoints = points;
        }

        #region Properties
        public AudiogramCurve LeftAcCurve { get; set; }
        public AudiogramCurve LeftBcCurve { get; set; }
        public AudiogramCurve LeftUclCurve { get; set; }
        public AudiogramCurve RightAcCurve { get; set; }
        public AudiogramCurve RightBcCurve { get; set; }
        public AudiogramCurve RightUclCurve { get; set; }

        /// <summary>
        /// Each speech getter returns 40 on every read and has no setter, so a two-way binding
        /// can't write to it.
        /// </summary>
        public int? SpeechMclLeft { get { return 40; } }
        public int? SpeechMclRight { get { return 40; } }
        public int? SpeechMclBinauralRight { get { return 40; } }
        public int? SpeechMclBinauralLeft { get { return 40; } }

        public int? SpeechUclRight { get { return 40; } }
        public int? SpeechUclBinauralRight { get { return 40; } }
        public int? SpeechUclLeft { get { return 40; } }
        public int? SpeechUclBinauralLeft { get { return 40; } }

        public int? SpeechSrtLeft { get { return 40; } }
        public int? SpeechSrtRight { get { return 40; } }
        public int? SpeechSrtBinaural { get { return 40; } }

        public int? SpeechWrPercentLeft { get { return 40; } }
        public int? SpeechWrPercentRight { get { return 40; } }
        public int? SpeechWrPercentBinaural { get { return 40; } }

        public int? SpeechWrPresentationLevelLeft { get { return 40; } }
        public int? SpeechWrPresentationLevelRight { get { return 40; } }
        public int? SpeechWrPresentationLevelBinauralRight { get { return 40; } }
        public int? SpeechWrPresentationLevelBinauralLeft { get { return 40; } }

        /// <summary>
        /// Returned on every read; it is not loaded from any audiogram.
        /// </summary>
        public string Notes { get { return "Audiogram notes go here..."; } }
        #endregion
    }
}
