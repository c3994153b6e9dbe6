/*
 * Supplies one side's audiogram to the verification report chart as frequency-sorted series. Each
 * curve property calls GetAudiogramCurveAsSortedList with a curve code and a point type. That
 * method picks the matching spectrum and keeps only points of that type, so one curve's normal and
 * no-response points land in separate series. Nothing is cached: every read builds a new list from
 * the audiogram as it is at that moment.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public class VerificationReportAudiogramViewModel : PropertyChangedViewModel, IVerificationReportAudiogramVM
    {
        /// <summary>
        /// May be null, in which case every curve property returns an empty list.
        /// </summary>
        private readonly IAudiogram _audiogram;
        private readonly FittingSide _side;

        #region Constructor

        public VerificationReportAudiogramViewModel(FittingSide side, IAudiogram audiogram)
        {
            this._side = side;
            this._audiogram = audiogram;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// This is the series of normal air-conduction points; the three NoResponse properties
        /// below hold the other point type for the same curves.
        /// </summary>
        public SortedList<int, double> ACCurve
        {
            get { return GetAudiogramCurveAsSortedList("AC", AudiogramPointType.Normal); }
        }

        public SortedList<int, double> BCCurve
        {
            get { return GetAudiogramCurveAsSortedList("BC", AudiogramPointType.Normal); }
        }

        public SortedList<int, double> UCLCurve
        {
            get { return GetAudiogramCurveAsSortedList("UCL", AudiogramPointType.Normal); }
        }

        public SortedList<int, double> ACCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList("AC", AudiogramPointType.NoResponse); }
        }

        public SortedList<int, double> BCCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList("BC", AudiogramPointType.NoResponse); }
        }

        public SortedList<int, double> UCLCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList("UCL", AudiogramPointType.NoResponse); }
        }

        /// <summary>
        /// Returns an empty list when the audiogram or the chosen spectrum is null. An unknown
        /// curve code throws.
        /// </summary>
        protected SortedList<int, double> GetAudiogramCurveAsSortedList(string curveType, AudiogramPointType pointType)
        {
            SortedList<int, double> curveValuesSortedList = new SortedList<int, double>();

            if (_audiogram == null)
            {
                return curveValuesSortedList; // No audiogram available for this side
            }

            AudiogramSpectrum curveSpectrum;
            switch (curveType)
            {
                case "AC":
                    curveSpectrum = _audiogram.AirConductionThresholds;
                    break;

                case "BC":
                    curveSpectrum = _audiogram.BoneConductionThresholds;
                    break;

                case "UCL":
                    curveSpectrum = _audiogram.UncomfortableLevel;
                    break;

                default:
                    throw new Exception("Unexpected curve type!");
            }

            if (curveSpectrum == null)
            {
                return curveValuesSortedList; // This type of curve doesn't exist
            }

            // For example, a Normal point at 500 Hz and a NoResponse point at 1000 Hz give ACCurve
            // {500} and ACCurveNoResponse {1000}.
            foreach (int frequency in curveSpectrum.Keys)
            {
                AudiogramPoint point = curveSpectrum[frequency];
                if (point.AudiogramPointType == pointType)
                {
                    // Keyed by the point's own Frequency rather than the spectrum key.
                    // SortedList.Add throws if two kept points carry the same frequency.
                    curveValuesSortedList.Add(point.Frequency, point.Value);
                }
            }

            return curveValuesSortedList;
        }

        #endregion Properties

        #region IVerificationReportAudiogramVM Members

        /// <summary>
        /// Both axis labels are fetched from the translator on every read.
        /// </summary>
        public string XAxis
        {
            get { return UITranslator.GetString(ProFitStringKeys.SpeechMapFrequencyAxisLabel); }
        }

        public string YAxis
        {
            get { return UITranslator.GetString(ProFitStringKeys.AudiogramdBHLAxisLabel); }
        }

        public FittingSide Side
        {
            get { return _side; }
        }

        #endregion IVerificationReportAudiogramVM Members
    }
}
