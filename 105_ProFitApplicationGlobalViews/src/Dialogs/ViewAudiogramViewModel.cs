#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

using System.Globalization;

using ProFitStringEnums;

#endregion Using Directives

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Provides the ViewModel for the <see cref="ViewAudiogramView"/>.
    /// </summary>
    public class ViewAudiogramViewModel : AudiogramViewModelBase
    {
        #region Fields

        private readonly IWPFDialog _wpfDialog;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewAudiogramViewModel" /> class.
        /// </summary>
        /// <param name="communicationsViewModel">Cloud communications view model.</param>
        /// <param name="dialog">This is the dialog window for which the interface is being built.</param>
        public ViewAudiogramViewModel(CommunicationsViewModel communicationsViewModel, IWPFDialog dialog)
        {
            // The dialog is required: every close path calls PerformClose on it, so a null dialog
            // fails here at construction rather than later when the user clicks a button.
            _wpfDialog = dialog.ThrowIfNull("dialog");
            // The communications proxy is read by ShowAudiogramWarning and by the edit command to
            // test IsInFittingSession, so it must exist before any property is bound.
            _communicationsViewModel = communicationsViewModel.ThrowIfNull("communicationsViewModel");

            // The commands are created before UpdateUIProperties runs, so bindings that resolve
            // while change notifications fire already find non-null commands.
            OkCommand = new DelegateCommand(ExecuteOK);
            EditAudiogramCommand = new DelegateCommand(ExecuteEditAudiogram);
            UsePredictedDataCommand = new DelegateCommand(ExecuteUsePredictedData);

            // Read the Audiogram from the HA and update the audiogram curves for viewing
            UpdateAudiograms();

            // This runs after UpdateAudiograms so the curves and the invalid-audiogram check see
            // the audiogram that was just read. It may close the dialog straight away if the
            // invalid-audiogram alert flag is set but the data is now valid.
            UpdateUIProperties();

            // Audiogram Dialog is open, don't permit get audiogram again until dialog is closed.
            AudiogramManager.Instance.IsShowingAudiogramDialog = true;
            
            // The flag that blocks a second audiogram fetch is set before Initialize.
            // UnsubscribeFromEvents clears it again, which is why every path that closes this
            // dialog goes through UnsubscribeFromEvents.
            Initialize();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets the OKCommand.
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Gets the EditAudiogramCommand.
        /// </summary>
        public ICommand EditAudiogramCommand { get; private set; }

        /// <summary>
        /// Gets the UsePredictedDataCommand.
        /// </summary>
        public ICommand UsePredictedDataCommand { get; private set; }

        /// <summary>
        /// Gets or sets the RightGraph.
        /// </summary>
        public GraphControl RightGraph { get; set; }

        /// <summary>
        /// Gets or sets the LeftGraph.
        /// </summary>
        public GraphControl LeftGraph { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show the invalid audiogram message box.
        /// </summary>
        public bool IsAlertDialogDueToInvalidAudiogram { get; set; }

        /// <summary>
        /// Gets a value indicating whether the office system supports Noah Audiogram integration.
        /// </summary>
        public bool OfficeSystemSupportsNoahAudiogram
        {
            get
            {
                var officeSystem = OfficeSystemRoot.Instance;
                return officeSystem.OfficeSystemSupportsNoahAudModule;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Noah Audiogram should be enabled.
        /// </summary>
        public bool EnableNoahAud
        {
            get
            {
                var officeSystem = OfficeSystemRoot.Instance;
                return officeSystem.OfficeSystemHasNoahAudModuleInstalled;
            }
        }

        /// <summary>
        /// X Axis string
        /// </summary>
        public string XAxis
        {
            get
            {
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.ViewAudiogram_AxisLabel_X);
            }
        }

        /// <summary>
        /// Y Axis string
        /// </summary>
        public string YAxis
        {
            get
            {
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.ViewAudiogram_AxisLabel_Y);
            }
        }

        /// <summary>
        /// Gets the Left Audiogram Source.
        /// </summary>
        public string LeftAudiogramSource
        {
            get
            {
                return _leftAudiogramSource;
            }
        }

        /// <summary>
        /// Gets the Right Audiogram Source.
        /// </summary>
        public string RightAudiogramSource
        {
            get
            {
                return _rightAudiogramSource;
            }
        }

        /// <summary>
        /// Gets all the Left Air Conduction points. These are the mixture, patient entered, and estimated points.
        /// </summary>
        public SortedList<int, double> AllLeftACPoints
        {
            get
            {
                // When the estimated points are hidden, this returns exactly the LeftACCurve list,
                // so the "All" binding and the measured binding show the same data.
                if (ShowEstimatedDataForLeftSide)
                {
                    // Including estimated data.
                    return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                         "AC",
                                                         AudiogramPointType.Normal,
                                                         true);
                }

                // Not including estimated data.
                return LeftACCurve;
            }
        }

        /// <summary>
        /// Gets the Left Air Conduction points. These are the mixture and patient entered, they do not include estimated.
        /// </summary>
        public SortedList<int, double> LeftACCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "AC",
                                                     AudiogramPointType.Normal,
                                                     false);
            }
        }

        /// <summary>
        /// Gets all the Right Air Conduction points. These are the mixture, patient entered, and estimated points.
        /// </summary>
        public SortedList<int, double> AllRightACPoints
        {
            get
            {
                if (ShowEstimatedDataForRightSide)
                {
                    // Including estimated data.
                    return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                         "AC",
                                                         AudiogramPointType.Normal,
                                                         true);
                }

                // Not including estimated data. 
                return RightACCurve;
            }
        }

        /// <summary>
        /// Gets the Right Air Conduction points. These are the mixture and patient entered, they do not include estimated.
        /// </summary>
        public SortedList<int, double> RightACCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "AC",
                                                     AudiogramPointType.Normal,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Left Bone Conduction points. These are the mixture and patient entered, they do not include estimated.
        /// </summary>
        public SortedList<int, double> LeftBCCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "BC",
                                                     AudiogramPointType.Normal,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Right Bone Conduction points. These are the mixture and patient entered, they do not include estimated.
        /// </summary>
        public SortedList<int, double> RightBCCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "BC",
                                                     AudiogramPointType.Normal,
                                                     false);
            }
        }

        /// <summary>
        /// Gets all the Left UCL points. These are the mixture, patient entered, and estimated points.
        /// </summary>
        public SortedList<int, double> AllLeftUCLPoints
        {
            get
            {
                if (ShowEstimatedDataForLeftSide)
                {
                    // Including estimated data.
                    return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                         "UCL",
                                                         AudiogramPointType.Normal,
                                                         true);
                }

                // Not including estimated data.
                return LeftUCLCurve;
            }
        }

        /// <summary>
        /// Gets the Left UCL points. These are the mixture and patient entered, they do not include estimated.
        /// </summary>
        public SortedList<int, double> LeftUCLCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "UCL",
                                                     AudiogramPointType.Normal,
                                                     false);
            }
        }

        /// <summary>
        /// Gets all the Right UCL points. These are the mixture, patient entered, and estimated points.
        /// </summary>
        public SortedList<int, double> AllRightUCLPoints
        {
            get
            {
                if (ShowEstimatedDataForRightSide)
                {
                    // Including estimated data.
                    return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                         "UCL",
                                                         AudiogramPointType.Normal,
                                                         true);
                }

                // Not including estimated data.
                return RightUCLCurve;
            }
        }
        
        /// <summary>
        /// Gets the Right UCL points. These are the mixture and patient entered, they do not include estimated.
        /// </summary>
        public SortedList<int, double> RightUCLCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "UCL",
                                                     AudiogramPointType.Normal,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Left Estimated Air Conduction points, from mixture and patient entered data.
        /// </summary>
        public SortedList<int, double> EstimatedLeftACCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "AC",
                                                     AudiogramPointType.Estimated,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Right Estimated Air Conduction points, from mixture and patient entered data.
        /// </summary>
        public SortedList<int, double> EstimatedRightACCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "AC",
                                                    AudiogramPointType.Estimated,
                                                    false);
            }
        }

        /// <summary>
        /// Gets the Left Estimated Bone Conduction points, from mixture and patient entered data.
        /// </summary>
        public SortedList<int, double> EstimatedLeftBCCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "BC",
                                                    AudiogramPointType.Estimated,
                                                    false);
            }
        }

        /// <summary>
        /// Gets the Right Estimated Bone Conduction points, from mixture and patient entered data.
        /// </summary>
        public SortedList<int, double> EstimatedRightBCCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "BC",
                                                    AudiogramPointType.Estimated,
                                                    false);
            }
        }

        /// <summary>
        /// Gets the Left Estimated Uncomfortable Loudness Level points, from mixture and patient entered data.
        /// </summary>
        public SortedList<int, double> EstimatedLeftUCLCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "UCL",
                                                     AudiogramPointType.Estimated,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Right Estimated Uncomfortable Loudness Level points, from mixture and patient entered data.
        /// </summary>
        public SortedList<int, double> EstimatedRightUCLCurve
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "UCL",
                                                     AudiogramPointType.Estimated,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Left Air Conduction points that are the No Response.
        /// </summary>
        public SortedList<int, double> LeftACCurveNoResponse
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "AC",
                                                     AudiogramPointType.NoResponse,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Right Air Conduction points that are the No Response.
        /// </summary>
        public SortedList<int, double> RightACCurveNoResponse
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "AC",
                                                     AudiogramPointType.NoResponse,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Left Bone Conduction points that are the No Response.
        /// </summary>
        public SortedList<int, double> LeftBCCurveNoResponse
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "BC",
                                                     AudiogramPointType.NoResponse,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Right Bone Conduction points that are the No Response.
        /// </summary>
        public SortedList<int, double> RightBCCurveNoResponse
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "BC",
                                                     AudiogramPointType.NoResponse,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Left Uncomfortable Listening Level points that are the No Response.
        /// </summary>
        public SortedList<int, double> LeftUCLCurveNoResponse
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Left,
                                                     "UCL",
                                                     AudiogramPointType.NoResponse,
                                                     false);
            }
        }

        /// <summary>
        /// Gets the Right Uncomfortable Listening Level points that are the No Response.
        /// </summary>
        public SortedList<int, double> RightUCLCurveNoResponse
        {
            get
            {
                return GetAudiogramCurveAsSortedList(FittingSide.Right,
                                                     "UCL",
                                                     AudiogramPointType.NoResponse,
                                                     false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the audiogram is invalid (all no response). 
        /// It is evaluated for both sides.
        /// </summary>
        public bool IsAudiogramInvalid
        {
            get
            {
                return GetIsAudiogramInvalid(FittingSide.Binaural);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the invalid audiogram warning.
        /// </summary>
        public bool ShowAudiogramWarning
        {
            get
            {
                // The warning shows only for an all-no-response audiogram during a fitting
                // session. Outside a session, estimated points stay hidden even when the audiogram
                // is invalid.
                return IsAudiogramInvalid && _communicationsViewModel.CommunicationsFittingProxy.IsInFittingSession;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the estimated data for the right side.
        /// <para></para>If the audiogram warning is shown, then true.
        /// <para></para>If in cros mode, then false.
        /// </summary>
        public bool ShowEstimatedDataForRightSide
        {
            get
            {
                IVirtualHearingAid rightHearingAid = GetInstrumentForSideOrNull(Side.Right);
                // Estimated points on this side need a fitted right instrument that is not a CROS
                // device, and the warning must be showing. With no instrument on this side the
                // result is false.
                return rightHearingAid != null && rightHearingAid.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Cros && ShowAudiogramWarning;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the estimated data for the left side.
        /// <para></para>If the audiogram warning is shown, then true.
        /// <para></para>If in cros mode, then false.
        /// </summary>
        public bool ShowEstimatedDataForLeftSide
        {
            get
            {
                IVirtualHearingAid leftHearingAid = GetInstrumentForSideOrNull(Side.Left);
                // The same rule applies for the left side: an instrument must exist, it must not
                // be a CROS device, and the invalid-audiogram warning must be active.
                return leftHearingAid != null && leftHearingAid.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Cros && ShowAudiogramWarning;
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void ExecuteOK(object parameter)
        {
            // Unsubscribing clears IsShowingAudiogramDialog; if it were skipped, later audiogram
            // fetches would stay blocked after the dialog closes.
            UnsubscribeFromEvents();

            // Safe close of dialog.
            _wpfDialog?.PerformClose();
        }

        /// <summary>
        /// Launch the audiogram module for the patient's audiogram data.
        /// </summary>
        /// <param name="parameter">Any parameter</param>
        private void ExecuteEditAudiogram(object parameter)
        {
            TrackData.EditAudiogramClicked();
            try
            {
                // The dialog closes only when the office system reports that its editor ran. A
                // false return leaves the dialog open without any message.
                if (OfficeSystemRoot.Instance.InvokeAudiogram())
                {
                    // During a fitting session the dialog stays open while the audiogram is still
                    // invalid or the invalid-audiogram alert is active. UpdateUIProperties then
                    // closes it once valid data arrives.
                    if(!_communicationsViewModel.CommunicationsFittingProxy.IsInFittingSession || (!this.IsAudiogramInvalid && !this.IsAlertDialogDueToInvalidAudiogram))
                    {
                        UnsubscribeFromEvents();
                        _wpfDialog.PerformClose();
                    }
                }
            }
            catch (Exception exc)
            {
                // Tell the user there was an error.
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.Report_NoahAudiogram_Error_Message),
                                              UITranslator.GetString(ProFitStringKeys.Report_NoahAudiogram_Error_Title),
                                              MessageBoxButtons.OK,
                                              CustomMessageBoxIcon.Error);

                // Failures are logged at Info level with the full exception text, after the user
                // has been shown the error box.
                BasicLogManager.GetLogger(GetType()).Info(string.Format(CultureInfo.InvariantCulture, "Error showing Noah Audiogram Module: {0}", exc));
            }
        }

        /// <summary>
        /// Method to execute when the Use Predicted Data is clicked.
        /// </summary>
        /// <param name="parameter">Any parameter.</param>
        private void ExecuteUsePredictedData(object parameter)
        {
            // If the alert dialog was shown, the patient chose to proceed with estimated data. 
            if (IsAlertDialogDueToInvalidAudiogram)
            {
                // Determine if we can track.
                // Find the ATL or BC curve from the original audiogram data for Left and Right.
                AudiogramSpectrum scLeftATLCurve = GetATLOrBoneCurve(_audiogramsWithoutEstimatedPoints.Left, _fittingFormulas.Left);
                // An empty spectrum counts the same as a missing one. Only a side with at least
                // one point is treated as having valid data.
                bool hasValidLeftCurve = scLeftATLCurve != null && scLeftATLCurve.Any();
                // This stays false whenever the left side has valid data, so the right side is
                // checked only when the left side has none.
                bool hasNoValidCurve = false;
                if (!hasValidLeftCurve)
                {
                    // The right curve is chosen by the right side's own formula: bone conduction
                    // when that formula uses only bone conduction, otherwise air conduction.
                    AudiogramSpectrum scRightATLCurve = GetATLOrBoneCurve(_audiogramsWithoutEstimatedPoints.Right, _fittingFormulas.Right);
                    bool hasValidRightCurve = scRightATLCurve != null && scRightATLCurve.Any();
                    // The result is true only when neither side has a usable curve, taken from the
                    // audiograms without estimated points.
                    hasNoValidCurve = !hasValidRightCurve;
                }

                // Track the predicted data usage if user does not have valid data on both Left (or Left-Only), and Right (or Right-Only) sides
                TrackData.TrackUseEstimatedAudiogramData(hasNoValidCurve);
            }

            // Save the estimated audiogram data and then close the window.
            AudiogramManager.Instance.AddEstimatedAudiogramData(FittingSide.Binaural, _audiograms.Right, _audiograms.Left, _fittingFormulas.Right, _fittingFormulas.Left);
            // The estimated data is saved for both sides before unsubscribing and closing, so it
            // is stored even though the dialog goes away.
            UnsubscribeFromEvents();
            _wpfDialog.PerformClose();
        }

		/// <summary>
		/// Determines whether or not to get the curve that shows the air conduction threshold for that side in the context's current fitting formula.
		/// </summary>
		/// <param name="audiogram">The audiogram to determine if needed to get the bone or ATL curve.</param>
		/// <param name="fittingFormula">The fitting formula to determine if needed to get the bone or ATL curve.</param>
		/// <returns>
		/// The collection that has the curve.
		/// </returns>
		private AudiogramSpectrum GetATLOrBoneCurve(IAudiogram audiogram, FittingFormulaName fittingFormula)
        {
			// Formulas that use only bone conduction are judged by bone thresholds, so a side with
			// air data alone counts as having no usable curve for them.
			return fittingFormula.UsesBoneConductionOnly ? audiogram.BoneConductionThresholds : audiogram.AirConductionThresholds;
        }

        /// <summary>
        /// Unsubscribe from the events.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            // The base unsubscribe runs first, then the dialog-open flag is cleared. The override
            // is called from every close path in this class.
            base.UnsubscribeFromEvents();

            // Set back to false.
            AudiogramManager.Instance.IsShowingAudiogramDialog = false;
        }
        #endregion Private Methods

        /// <summary>
        /// The invalid-audiogram check runs before the notifications, so if it closes the dialog no
        /// bindings are refreshed against data that is being left behind.
        /// </summary>
        public override void UpdateUIProperties()
        {
            //if estimated left does not have audiogram data check audiogram values - this is needed when user selects use prediced audiogram data.
            //There is no check to see if properties change - this is an event that is expected to only happen once.
            EvaluateDialogForInvalidAudiogram();

            // Every bound curve and flag is raised together, because each getter recomputes from
            // the current audiograms and none of them caches a value.
            OnPropertyChanged("IsAudiogramInvalid");
            OnPropertyChanged("ShowAudiogramWarning");
            OnPropertyChanged("ShowEstimatedDataForRightSide");
            OnPropertyChanged("ShowEstimatedDataForLeftSide");
            OnPropertyChanged("LeftACCurve");
            OnPropertyChanged("RightACCurve");
            OnPropertyChanged("LeftBCCurve");
            OnPropertyChanged("RightBCCurve");
            OnPropertyChanged("LeftUCLCurve");
            OnPropertyChanged("RightUCLCurve");
            OnPropertyChanged("LeftACCurveNoResponse");
            OnPropertyChanged("RightACCurveNoResponse");
            OnPropertyChanged("LeftBCCurveNoResponse");
            OnPropertyChanged("RightBCCurveNoResponse");
            OnPropertyChanged("LeftUCLCurveNoResponse");
            OnPropertyChanged("RightUCLCurveNoResponse");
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
            OnPropertyChanged("LeftAudiogramSource");
            OnPropertyChanged("RightAudiogramSource");
        }

        /// <summary>
        /// This auto-closes the dialog only when it was opened as the invalid-audiogram alert and
        /// the audiogram has since become valid. The flag is cleared first so the close does not
        /// run twice.
        /// </summary>
        private void EvaluateDialogForInvalidAudiogram()
        {
            //if dialog is open but audiogram is no longer invalid then close the dialog since there is no longer a need to show dialog.
            if (IsAlertDialogDueToInvalidAudiogram && !IsAudiogramInvalid)
            {
                IsAlertDialogDueToInvalidAudiogram = false;
                UnsubscribeFromEvents();
                _wpfDialog.PerformClose();
            }
        }
    }
}
