/*
 * Builds the audiogram report's data from the audiogram currently held by the AudiogramManager
 * singleton. The constructor first creates six empty curves, one per ear for air conduction, bone
 * conduction and UCL, and then fills them. PopulateAudiogramData passes the raw audiogram to an
 * AudiogramParser, turns each parsed curve into a collection of AudiogramPoint, and turns each
 * speech measurement into a nullable int. IsInRange is the shared filter: curve points outside it
 * are dropped and speech values outside it become null. Pure tone averages and notes are not
 * stored; they are worked out again on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.AudiogramEditor;
using ProFit.Controls.General.WPF;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.RawDataProvider;

namespace ProFit.Application.GlobalViews.AudiogramReport
{
    public class AudiogramReportViewModel : ViewModelBase, IAudiogramReportViewModel
    {
        /// <summary>
        /// The two calls must stay in this order, because PopulateAudiogramData assigns point
        /// collections to curve objects that InitDefaultCurveLists creates.
        /// </summary>
        public AudiogramReportViewModel()
            : base(null)
        {
            this.InitDefaultCurveLists();
            this.PopulateAudiogramData();
        }

        #region Properties
        /// <summary>
        /// The setters are private auto-properties, so replacing a value raises no change
        /// notification of its own.
        /// </summary>
        public AudiogramCurve LeftAcCurve { get; private set; }
        public AudiogramCurve RightAcCurve { get; private set; }
        public AudiogramCurve LeftBcCurve { get; private set; }
        public AudiogramCurve RightBcCurve { get; private set; }
        public AudiogramCurve LeftUclCurve { get; private set; }
        public AudiogramCurve RightUclCurve { get; private set; }

        public int? SpeechMclBinauralLeft { get; private set; }
        public int? SpeechMclBinauralRight { get; private set; }
        public int? SpeechMclLeft { get; private set; }
        public int? SpeechMclRight { get; private set; }

        public int? SpeechSrtBinaural { get; private set; }
        public int? SpeechSrtLeft { get; private set; }
        public int? SpeechSrtRight { get; private set; }

        public int? SpeechUclBinauralLeft { get; private set; }
        public int? SpeechUclBinauralRight { get; private set; }
        public int? SpeechUclLeft { get; private set; }
        public int? SpeechUclRight { get; private set; }

        public int? SpeechWrPercentBinaural { get; private set; }
        public int? SpeechWrPercentLeft { get; private set; }
        public int? SpeechWrPercentRight { get; private set; }

        public int? SpeechWrPresentationLevelBinauralLeft { get; private set; }
        public int? SpeechWrPresentationLevelBinauralRight { get; private set; }
        public int? SpeechWrPresentationLevelLeft { get; private set; }
        public int? SpeechWrPresentationLevelRight { get; private set; }

        /// <summary>
        /// Recomputed on every read from the current air-conduction curve by the editor's static
        /// helper, so it follows whatever points that curve holds.
        /// </summary>
        public string RightPureToneAverage { get { return AudiogramEditorViewModel.CalculatePureToneAverage(RightAcCurve); } }
        public string LeftPureToneAverage { get { return AudiogramEditorViewModel.CalculatePureToneAverage(LeftAcCurve); } }
        /// <summary>
        /// Read live from the manager each time, so it can differ from the curves if the manager's
        /// audiogram changes after construction.
        /// </summary>
        public string Notes { get { return AudiogramManager.Instance.Notes; } }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Populates the view model with the office system audiogram data, or does nothing if the data
        /// is not available.
        /// </summary>
        public void PopulateAudiogramData()
        {
            // With no current audiogram, the curves keep the empty state from
            // InitDefaultCurveLists and every speech value stays null.
            IOfficeSystemAudiogram officeSystemAudiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogram;

            if (officeSystemAudiogram == null)
            {
                return;
            }

            // The parser is given the data format together with the raw data, so it can read the
            // data in the right format.
            var parser = new AudiogramParser();
            parser.SetBlob(officeSystemAudiogram.DataFormat, officeSystemAudiogram.Data);

            // Each parsed curve comes back keyed by frequency; the existing curve objects are kept
            // and only their point collections are replaced.
            var curveAcRight = parser.GetTHRCurve(AudiogramSide.RIGHT, ConductionEnum.AIR);
            this.RightAcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(curveAcRight);

            var curveAcLeft = parser.GetTHRCurve(AudiogramSide.LEFT, ConductionEnum.AIR);
            this.LeftAcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(curveAcLeft);

            var curveBcLeft = parser.GetTHRCurve(AudiogramSide.LEFT, ConductionEnum.BONE);
            this.LeftBcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(curveBcLeft);

            var curveBcRight = parser.GetTHRCurve(AudiogramSide.RIGHT, ConductionEnum.BONE);
            this.RightBcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(curveBcRight);

            var curveUclLeft = parser.GetUCLCurve(AudiogramSide.LEFT);
            this.LeftUclCurve.ObservableCurvePoints = this.CopyAudiogramPoints(curveUclLeft);

            var curveUclRight = parser.GetUCLCurve(AudiogramSide.RIGHT);
            this.RightUclCurve.ObservableCurvePoints = this.CopyAudiogramPoints(curveUclRight);

            // Each parser call returns a double; GetSpeechValue rounds it to an int or maps an
            // out-of-range value to null.
            this.SpeechSrtRight = this.GetSpeechValue(parser.GetSpeechSRTPoint(AudiogramSide.RIGHT));
            this.SpeechMclRight = this.GetSpeechValue(parser.GetSpeechMCLPoint(AudiogramSide.RIGHT));
            this.SpeechUclRight = this.GetSpeechValue(parser.GetSpeechUCLPoint(AudiogramSide.RIGHT));
            this.SpeechWrPercentRight = this.GetSpeechValue(parser.GetSpeechWRSPercentPoint(AudiogramSide.RIGHT));
            this.SpeechWrPresentationLevelRight = this.GetSpeechValue(parser.GetSpeechWRSLevelPoint(AudiogramSide.RIGHT));

            this.SpeechSrtLeft = this.GetSpeechValue(parser.GetSpeechSRTPoint(AudiogramSide.LEFT));
            this.SpeechMclLeft = this.GetSpeechValue(parser.GetSpeechMCLPoint(AudiogramSide.LEFT));
            this.SpeechUclLeft = this.GetSpeechValue(parser.GetSpeechUCLPoint(AudiogramSide.LEFT));
            this.SpeechWrPercentLeft = this.GetSpeechValue(parser.GetSpeechWRSPercentPoint(AudiogramSide.LEFT));
            this.SpeechWrPresentationLevelLeft = this.GetSpeechValue(parser.GetSpeechWRSLevelPoint(AudiogramSide.LEFT));
       
            // Binaural SRT and word-recognition percent are single values read with the BINAURAL
            // side, while binaural MCL, UCL and presentation level are read once per ear through
            // the separate binaural parser methods.
            this.SpeechSrtBinaural = this.GetSpeechValue(parser.GetSpeechSRTPoint(AudiogramSide.BINAURAL));
            this.SpeechMclBinauralRight = this.GetSpeechValue(parser.GetSpeechMCLBinauralPoint(AudiogramSide.RIGHT));
            this.SpeechMclBinauralLeft = this.GetSpeechValue(parser.GetSpeechMCLBinauralPoint(AudiogramSide.LEFT));
            this.SpeechUclBinauralRight = this.GetSpeechValue(parser.GetSpeechUCLBinauralPoint(AudiogramSide.RIGHT));
            this.SpeechUclBinauralLeft = this.GetSpeechValue(parser.GetSpeechUCLBinauralPoint(AudiogramSide.LEFT));
            this.SpeechWrPercentBinaural = this.GetSpeechValue(parser.GetSpeechWRSPercentPoint(AudiogramSide.BINAURAL));
            this.SpeechWrPresentationLevelBinauralRight = this.GetSpeechValue(parser.GetSpeechWRSLevelBinauralPoint(AudiogramSide.RIGHT));
            this.SpeechWrPresentationLevelBinauralLeft = this.GetSpeechValue(parser.GetSpeechWRSLevelBinauralPoint(AudiogramSide.LEFT));
        }

        /// <summary>
        /// Creates a new curve object for each ear and type and sets its side and curve type; the
        /// point collections are filled later.
        /// </summary>
        private void InitDefaultCurveLists()
        {
            this.LeftAcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Left, CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AC };
            this.LeftBcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Left, CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BC };
            this.LeftUclCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Left, CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL };

            this.RightAcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.AC };
            this.RightBcCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.BC };
            this.RightUclCurve = new AudiogramCurve() { Side = Zenrovio.AudiogramModule.Data.Side.Right, CurveType = Zenrovio.AudiogramModule.Data.PureToneAudiogramType.UCL };
        }

        /// <summary>
        /// Converts a collection of FrequencyEntry values into an observable collection of AudiogramPoints 
        /// that can be assigned to the ObservableCurvePoints property.  If any of the FrequencyEntry scores
        /// are deemed to be outside of the valid level range, that FrequencyEntry
        /// value will not be converted for copying into the AudiogramPoints collection.
        /// </summary>
        /// <param name="points">A collection of FrequencyEntry values to convert to an AudiogramPoint collection.</param>
        /// <returns>An AudiogramPoint collection containing all values within range from the <paramref name="points"/> collection.</returns>
        private ObservableCollection<AudiogramPoint> CopyAudiogramPoints(Dictionary<int, FrequencyEntry> points)
        {
            // The result is never null: a null input gives an empty collection.
            var collection = new ObservableCollection<AudiogramPoint>();

            if (points != null)
            {
                // Points are added in the dictionary's enumeration order; this method does not
                // sort them.
                foreach (KeyValuePair<int, FrequencyEntry> point in points)
                {
                    // The score is converted with the invariant culture, so if it is a string it
                    // parses the same way on any locale. For example, a score of 1000 fails
                    // IsInRange and is skipped, while 999.5 is kept.
                    double score = Convert.ToDouble(point.Value.Score, CultureInfo.InvariantCulture);

                    // Don't add the point if it is out of range.
                    if (this.IsInRange(score))
                    {
                        // The no-response and masked flags are copied unchanged, so the chart can
                        // show them.
                        var audiogramPoint = new AudiogramPoint()
                        {
                            Frequency = point.Key,
                            Level = score,
                            IsNoResponse = point.Value.IsNoResponse,
                            IsMasked = point.Value.IsMasked,
                        };

                        collection.Add(audiogramPoint);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Get the speech value to set as nullable.  If the value is out of the valid level range, 
        /// then a null value will be returned.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Null if out of range, else int value.</returns>
        private int? GetSpeechValue(double value)
        {
            // For example, 1200 gives null, and -5.5 gives -6, because Convert.ToInt32 rounds
            // halves to the nearest even number (2.5 gives 2).
            if (!this.IsInRange(value))
            {
                return null;
            }

            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Check to see if the value is inside of the valid level range.
        /// </summary>
        /// <param name="value">The value to analyze.</param>
        /// <returns>True if the value is inside of the range.</returns>
        private bool IsInRange(double value)
        {
            // Both bounds are exclusive, so exactly 1000 or -1000 is out of range; NaN also fails
            // both comparisons and counts as out of range.
            return value < 1000d && value > -1000d;
        }
        #endregion Methods
    }
}
