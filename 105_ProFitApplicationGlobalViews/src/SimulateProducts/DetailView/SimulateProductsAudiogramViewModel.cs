/*
 * Supplies audiogram curves and fitting-range outlines to a graph view. Each curve property asks
 * the base helper GetAudiogramCurveAsSortedList for one ear, one kind (AC, BC or UCL) and one
 * point type; nothing is cached here. UpdateUIProperties announces every curve and fitting-range
 * property so bindings re-read them, then raises AudiogramUpdated. RefreshAudiograms records the
 * sides present on the shared FittingFormulaListManager before calling UpdateAudiograms.
 * GetPrimaryFittingRange turns a FittingRange into a closed list of points.
 */
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFitStringEnums;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class SimulateProductsAudiogramViewModel : AudiogramViewModelBase
    {
        /// <summary>
        /// Raised last by UpdateUIProperties, with null event arguments, after all property
        /// notifications.
        /// </summary>
        public event EventHandler AudiogramUpdated;
        public SimulateProductsAudiogramViewModel()
            : base()
        {
            // During construction no outside handler can be attached yet, so the AudiogramUpdated
            // raised inside UpdateUIProperties has no effect here.
            UpdateAudiograms();
            UpdateUIProperties();
            Initialize();
        }

        public string XAxis
        {
            // Looked up through UITranslator on every read, as is YAxis.
            get { return UITranslator.GetString(ProFitStringKeys.FITTING_Question_Title_Frequency); }
        }
        public string YAxis
        {
            get { return UITranslator.GetString(ProFitStringKeys.FITTING_Question_Title_HL); }
        }

        #region AC, BC and UCL Spectrum properties

        /// <summary>
        /// Gets all AC points for graph LeftEar
        /// </summary>
        public SortedList<int, double> AllLeftACPoints
        {
            // The All*Points properties pass true as the last argument where the matching *Curve
            // properties pass false; all other arguments are the same.
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "AC", AudiogramPointType.Normal,true); }
        }

        /// <summary>
        /// Gets the AC for graph LeftEar
        /// </summary>
        public SortedList<int, double> LeftACCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "AC", AudiogramPointType.Normal, false); }
        }

        public SortedList<int, double> AllRightACPoints
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "AC", AudiogramPointType.Normal, true); }
        }

        /// <summary>
        /// Gets the AC for graph RightEar
        /// </summary>
        public SortedList<int, double> RightACCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "AC", AudiogramPointType.Normal, false); }
        }

        /// <summary>
        /// Gets the BC for graph LeftEar
        /// </summary>
        public SortedList<int, double> LeftBCCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "BC", AudiogramPointType.Normal, false); }
        }

        /// <summary>
        /// Gets the BC for graph RightEar
        /// </summary>
        public SortedList<int, double> RightBCCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "BC", AudiogramPointType.Normal, false); }
        }

        /// <summary>
        /// Gets the UCL for graph AllLeftUCLPoints
        /// </summary>
        public SortedList<int, double> AllLeftUCLPoints
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "UCL", AudiogramPointType.Normal,true); }
        }

        /// <summary>
        /// Gets the UCL for graph LeftEar
        /// </summary>
        public SortedList<int, double> LeftUCLCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "UCL", AudiogramPointType.Normal, false); }
        }

        /// <summary>
        /// Gets the UCL for graph AllRightUCLPoints
        /// </summary>
        public SortedList<int, double> AllRightUCLPoints
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "UCL", AudiogramPointType.Normal, true); }
        }

        /// <summary>
        /// Gets the UCL for graph RightEar
        /// </summary>
        public SortedList<int, double> RightUCLCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "UCL", AudiogramPointType.Normal, false); }
        }

        /// <summary>
        /// The Estimated* properties request AudiogramPointType.Masked points for the same ear and
        /// kind.
        /// </summary>
        public SortedList<int, double> EstimatedLeftACCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "AC", AudiogramPointType.Masked, false); }
        }

        public SortedList<int, double> EstimatedRightACCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "AC", AudiogramPointType.Masked, false); }
        }

        public SortedList<int, double> EstimatedLeftBCCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "BC", AudiogramPointType.Masked, false); }
        }

        public SortedList<int, double> EstimatedRightBCCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "BC", AudiogramPointType.Masked, false); }
        }

        public SortedList<int, double> EstimatedLeftUCLCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "UCL", AudiogramPointType.Masked, false); }
        }

        public SortedList<int, double> EstimatedRightUCLCurve
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "UCL", AudiogramPointType.Masked, false); }
        }

        /// <summary>
        /// The *NoResponse properties request AudiogramPointType.NoResponse points.
        /// </summary>
        public SortedList<int, double> LeftACCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "AC", AudiogramPointType.NoResponse, false); }
        }

        public SortedList<int, double> RightACCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "AC", AudiogramPointType.NoResponse, false); }
        }

        public SortedList<int, double> LeftBCCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "BC", AudiogramPointType.NoResponse, false); }
        }

        public SortedList<int, double> RightBCCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "BC", AudiogramPointType.NoResponse, false); }
        }

        public SortedList<int, double> LeftUCLCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Left, "UCL", AudiogramPointType.NoResponse, false); }
        }

        public SortedList<int, double> RightUCLCurveNoResponse
        {
            get { return GetAudiogramCurveAsSortedList(FittingSide.Right, "UCL", AudiogramPointType.NoResponse, false); }
        }

        #endregion

        #region FittingRange properties

        /// <summary>
        /// The four fitting-range outlines are stored, not computed here; they change only through
        /// their setters, which go through SetProperty.
        /// </summary>
        private PointCollection _rightPrimaryFittingRange;
        public PointCollection RightPrimaryFittingRange
        {
            get { return _rightPrimaryFittingRange; }
            set { SetProperty(ref _rightPrimaryFittingRange, value, "RightPrimaryFittingRange"); }
        }

        private PointCollection _rightSecondaryFittingRange;
        public PointCollection RightSecondaryFittingRange
        {
            get { return _rightSecondaryFittingRange; }
            set { SetProperty(ref _rightSecondaryFittingRange, value, "RightSecondaryFittingRange"); }
        }

        private PointCollection _leftPrimaryFittingRange;
        public PointCollection LeftPrimaryFittingRange
        {
            get { return _leftPrimaryFittingRange; }
            set { SetProperty(ref _leftPrimaryFittingRange, value, "LeftPrimaryFittingRange"); }
        }

        private PointCollection _leftSecondaryFittingRange;
        public PointCollection LeftSecondaryFittingRange
        {
            get { return _leftSecondaryFittingRange; }
            set { SetProperty(ref _leftSecondaryFittingRange, value, "LeftSecondaryFittingRange"); }
        }
        #endregion

        ///<summary>
        /// Whether the audiogram is invalid for the selected devices on the given side.
        ///</summary>
        public bool IsAudiogramInvalid(FittingSide sideToCheck)
        {
            // Public entry point to the base check GetIsAudiogramInvalid for one side.
            return GetIsAudiogramInvalid(sideToCheck);
        }

        /// <summary>
        /// Builds a closed outline. With primary true it adds the upper curve in enumeration order,
        /// then the lower curve in reverse, then the first point again. For example, if upper
        /// enumerates 250:20, 1000:30 and lower 250:50, 1000:60, the points are (250,20),
        /// (1000,30), (1000,60), (250,50), (250,20).
        /// </summary>
        internal static PointCollection GetPrimaryFittingRange(FittingRange fittingRange, bool primary)
        {
            PointCollection result = new PointCollection();

            // A missing range or missing curve yields an empty collection, with no closing point.
            if ((fittingRange == null) || (fittingRange.UpperCurve == null) || (fittingRange.LowerCurve == null))
            {
                return result;
            }

            Spectrum upperCurve = fittingRange.UpperCurve;
            Spectrum lowerCurve = fittingRange.LowerCurve;

            if (primary)
            {
                for (int i = 0; i < upperCurve.Count; i++)
                {
                    // Each Spectrum entry's Key becomes X and its Value becomes Y.
                    var curvePoint = upperCurve.ElementAt(i);
                    result.Add(new Point(curvePoint.Key, curvePoint.Value));
                }
            }

            // The lower curve is added from its last entry to its first, so the outline runs back
            // along it.
            for (int i = lowerCurve.Count - 1; i >= 0; i--)
            {
                var curvePoint = lowerCurve.ElementAt(i);
                result.Add(new Point(curvePoint.Key, curvePoint.Value));
            }

            // With primary false the upper curve is skipped. The reversed lower points are
            // followed by each lower key again, in the same reverse order, at y = int.MinValue.
            if (!primary)
            {
                for (int i = lowerCurve.Count - 1; i >= 0; i--)
                {
                    // For example, lower 250:50, 1000:60 gives (1000,60), (250,50),
                    // (1000,MinValue), (250,MinValue), and then (1000,60) to close.
                    result.Add(new Point(lowerCurve.ElementAt(i).Key, int.MinValue));
                }
            }

            // Repeating the first point closes the outline; an empty result stays empty, as when
            // both curves have no points.
            if (result.Count > 0)
            {
                result.Add(result[0]);
            }

            return result;
        }

        /// <summary>
        /// The sides are stored on the shared singleton before UpdateAudiograms runs. This method
        /// does not call UpdateUIProperties, so it raises no property notifications itself.
        /// </summary>
        public void RefreshAudiograms(FittingSide deviceSidesPresent)
        {
            FittingFormulaListManager.Instance.SetSidesPresentInFitting(deviceSidesPresent);
            UpdateAudiograms();
        }

        /// <summary>
        /// Update UI properties that don't need to be recalculated
        /// </summary>
        public override void UpdateUIProperties()
        {
            // Notifies every curve property in this class, so bindings re-read each one through
            // the base helper. The four fitting-range notifications below re-read the stored
            // collections without recomputing them.
            OnPropertyChanged("LeftACCurve");
            OnPropertyChanged("RightACCurve");
            OnPropertyChanged("LeftBCCurve");
            OnPropertyChanged("RightBCCurve");
            OnPropertyChanged("LeftUCLCurve");
            OnPropertyChanged("RightUCLCurve");

            OnPropertyChanged("AllLeftUCLPoints");
            OnPropertyChanged("AllRightUCLPoints");
            OnPropertyChanged("AllLeftACPoints");
            OnPropertyChanged("AllRightACPoints");


            OnPropertyChanged("EstimatedLeftACCurve");
            OnPropertyChanged("EstimatedLeftBCCurve");
            OnPropertyChanged("EstimatedLeftUCLCurve");

            OnPropertyChanged("EstimatedRightACCurve");
            OnPropertyChanged("EstimatedRightBCCurve");
            OnPropertyChanged("EstimatedRightUCLCurve");

            OnPropertyChanged("LeftACCurveNoResponse");
            OnPropertyChanged("RightACCurveNoResponse");
            OnPropertyChanged("LeftBCCurveNoResponse");
            OnPropertyChanged("RightBCCurveNoResponse");
            OnPropertyChanged("LeftUCLCurveNoResponse");
            OnPropertyChanged("RightUCLCurveNoResponse");

            //fitting range curve change
            OnPropertyChanged("RightPrimaryFittingRange");
            OnPropertyChanged("LeftPrimaryFittingRange");
            OnPropertyChanged("RightSecondaryFittingRange");
            OnPropertyChanged("LeftSecondaryFittingRange");


            // Raised after every notification, so a subscriber sees the refreshed values. It
            // passes null arguments rather than EventArgs.Empty.
            AudiogramUpdated?.Invoke(this, null);
        }

    }
}
