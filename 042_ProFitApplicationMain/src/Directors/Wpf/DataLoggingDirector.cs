/*
 * Two directors for data logging: one shows the data-logging view in the fitting workspace, and
 * the other builds data-log report pages. DataLoggingDirector gets its view model through a child
 * composition container from the controller. It registers the binaural-support flag before imports
 * are satisfied, so parts in that container can import it. On initialization it decides whether
 * the next Show must switch to binaural. Show applies that switch, moves to a CROS transmitter
 * side if one exists, resets a custom preset to index 0 and activates the view model.
 * ShowCompletely checks data-log end dates for the active sides, warns once through a flag on
 * AppController, and then calls Show. DataLogReportDirector builds a main page, and optionally a
 * gain adaptation page, for each side except the CROS transmitter side.
 */
using System.Collections.Generic;
using Shared.Framework.MVVM;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Text;
using System.Windows;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Shared.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.CustomMessageCore;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.DataLog;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using PRINOZO.Fitting.Services.DataLog;
using System.Windows.Controls;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.EAModel;
using ProFitStringEnums;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// InheritedExport makes derived classes exported too, under this class's contract.
    /// </summary>
    [InheritedExport]
    public class DataLoggingDirector : FittingDirector
    {
        #region Variables

        /// <summary>
        /// Child container created in the constructor and owned by this director; it supplies the
        /// imported properties and is disposed in Dispose.
        /// </summary>
        private CompositionContainer _Container;
        /// <summary>
        /// Set by InitializeDirector and consumed, then cleared, by the first Show that runs while
        /// the director is hidden.
        /// </summary>
        private bool _IsSwitchToBinauralRequiredOnNextShow;
        #endregion

        #region Class Constructor

        public DataLoggingDirector(ProFitFittingController controller)
            : base(controller)
        {
            View = new DataLoggingView();

            _Container = _Controller.CreateFittingChildContainer();
            // The value must be registered before SatisfyImportsOnce so that parts composed in
            // this container can import it under this contract name. The property is read once
            // here, including any override in a derived class.
            AttributedModelServices.ComposeExportedValue(_Container, "isBinauralFeatureSupportIdentical", IsBinauralFeatureSupportIdentical);
            // Fills ServiceProvider and ViewModel; without this, ViewModel would still be null
            // when it is bound to the view below.
            AttributedModelServices.SatisfyImportsOnce(_Container, this);            

            View.DataContext = ViewModel;

            // InitializeDirector returns early once Initialized is set, so a later call does not
            // repeat the side check.
            InitializeDirector();
        }

        #endregion

        #region Properties

        [Import]
        private DataContextServiceProvider ServiceProvider { get; set; }

        [Import]
        protected DataLoggingViewModel ViewModel { get; private set; }

        private DataLoggingView View { get; set; }

        /// <summary>
        /// Exported under the same contract name that the constructor registers explicitly; this
        /// class returns true.
        /// </summary>
        [Export("isBinauralFeatureSupportIdentical")]
        public virtual bool IsBinauralFeatureSupportIdentical
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region PublicMethods

        public override void Dispose()
        {
            base.Dispose();
            // The child container is released after the base director.
            _Container?.Dispose();
        }

        public override FittingDirectorType FittingDirectorType
        {
            get { return FittingDirectorType.DataLoggingWpf; }
        }

        protected override void InitializeDirector()
        {
            if (Initialized)
                return;
            
            base.InitializeDirector();

            try
            {
                // This parses as (director is DataLoggingDirector) == false. A switch is needed
                // only when the previous compatible director was not data logging, the fitting
                // supports binaural and a single side is selected. For example, arriving from
                // another director with CurrentSide Left on a binaural fitting sets the flag.
                if (Controller.GetMostRecentlyCreatedCompatibleDirector(this) is DataLoggingDirector == false &&
                    Controller.Model.SupportedSide == FittingSide.Binaural &&
                    Controller.Model.CurrentSide != FittingSide.Binaural)
                {
                    _IsSwitchToBinauralRequiredOnNextShow = true;
                }
                else
                {
                    _IsSwitchToBinauralRequiredOnNextShow = false;
                }
            }
            finally
            {
                // In finally, so this director is recorded as most recent even if the side checks
                // throw, and the next compatible director sees it.
                Controller.SetMostRecentlyCreatedCompatibleDirector(this);
            }
        }


        public override void Show()
        {
            // Side changes, preset reset and activation run only when the director goes from
            // hidden to showing; adding the view and base.Show run on every call.
            if (IsShowing == false)
            {
                if (_IsSwitchToBinauralRequiredOnNextShow == true)
                {
                    // The binaural switch comes first, so the CROS check below can still narrow
                    // the side to a transmitter side.
                    Controller.Model.CurrentSide = FittingSide.Binaural;
                    _IsSwitchToBinauralRequiredOnNextShow = false;
                }

                IReadOnlyPair<IFittingInstrument> fittingInstruments;
                fittingInstruments = Controller.Model.FittingInstruments;
                // The first instrument configured as a CROS transmitter decides the current side,
                // and the loop stops there.
                foreach (Side currentSide in new SideHelper(Controller.Model.SupportedSide).SingleDormerex2SideIterator)
                {
                    IFittingInstrument currentFittingInstrument = fittingInstruments[currentSide];
                    if (currentFittingInstrument?.VirtualHearingAid?.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.Transmitter)
                    {
                        // OK, we're in CROS mode, Left or Right side.
                        Controller.Model.CurrentSide = currentSide.ToFittingSide();
                        break;
                    }
                }
                SelectFirstPresetIfCurrentIsCustom();

                ViewModel.IsActive = true;
            }

            InspireView.AddContent(View);
            base.Show();
        }

        private void SelectFirstPresetIfCurrentIsCustom()
        {
            // True when Either reports a custom current preset among the fitting instruments.
            var isCustomPreset = State.FittingInstruments.Either((x, _) => PresetUtils.IsCustomPreset(x.VirtualHearingAid, x.CurrentPresetIndex));
            // Preset 0 is set on the supported side and awaited synchronously through AsyncHelper,
            // which avoids blocking the dispatcher.
            if (isCustomPreset)
            {
                //We want to show the first preset for existing data-logging.
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.SetCurrentPresetIndexWithMediationAsync(State.SupportedSide, 0));
            }
        }

        public override void ShowCompletely()
        {
            // Starts true, and each side that has a data-log service ANDs in its result; a side
            // without a service leaves it unchanged.
            bool datesAreValid = true;

            if ((Controller.Model.CurrentSide == FittingSide.Left) ||
                (Controller.Model.CurrentSide == FittingSide.Binaural))
            {
                if (State.LeftContext.FittingInstrument.DataLogSideManager.DataLogService != null)
                {
                    IBasicDataLogService leftDataLog = State.LeftContext.FittingInstrument.DataLogSideManager.DataLogService;
                    datesAreValid &= DataLogDatesAreValid(leftDataLog);
                }
            }

            if ((Controller.Model.CurrentSide == FittingSide.Right) ||
                (Controller.Model.CurrentSide == FittingSide.Binaural))
            {
                if (State.RightContext.FittingInstrument.DataLogSideManager.DataLogService != null)
                {
                    IBasicDataLogService rightDataLog = State.RightContext.FittingInstrument.DataLogSideManager.DataLogService;
                    // Because of the extra && datesAreValid, a left side that failed already skips
                    // the right check, so the right log is not recalculated. For example, left
                    // invalid means the right DataLogDatesAreValid is never called.
                    datesAreValid &= datesAreValid && DataLogDatesAreValid(rightDataLog);
                }
            }

            if (datesAreValid == false)
            {
                // The flag lives on the application controller, and the code shown never resets
                // it, so the warning appears at most once across all data-logging directors.
                if (AppController.Instance.ValidDatesWarningShown == false)
                {
                    SimpleCustomWpfMessageBox.Show(
                        UITranslator.GetString(ProFitStringKeys.DataLogging_InvalidEndDateText),
                        UITranslator.GetString(ProFitStringKeys.DataLogging_InvalidEndDate),
                        MessageBoxButtons.OK,
                        CustomMessageBoxIcon.Information);

                    AppController.Instance.ValidDatesWarningShown = true; // suppress future warning messages
                }
            }

            // Show runs whether or not the dates were valid; the warning is informational only.
            Show();
        }

        /// <summary>
        /// Ensures that the datalog service object has valid start and end dates.
        /// </summary>
        /// <param name="dataLog">The data log service to check.</param>
        /// <returns>True if the patient has a data-log present with valid start and end dates;
        /// otherwise, if the side has no data log or the data log dates are not valid, returns false.</returns>
        private static bool DataLogDatesAreValid(IBasicDataLogService dataLog)
        {
            // A null service counts as invalid.
            if (dataLog != null)
            {
                if (dataLog.EndDateIsValid == false)
                {
                    // recalculate data log statistics
                    // DataLogService will attempt to correct invalid end date and recalculate statistics            
                    dataLog.RecalculateStatistics();
                }

                // if datalog still invalid, then give up.
                return dataLog.EndDateIsValid;
            }

            return false;
        }

        public override void Hide()
        {
            // Only the left instrument's CROS type is checked; when it is set, leaving this view
            // selects the binaural side through the same gesture as the button.
            if (Controller.FittingModel.LeftFittingInstrument.VirtualHearingAid != null && Controller.FittingModel.LeftFittingInstrument.CrosDeviceType != CrosDeviceType.None)
            {
                Controller.Gesture_SelectBinauralSideButtonClicked();
            }

            InspireView.RemoveContent(View);            

            // Deactivated after the view is removed, the reverse of the order used in Show.
            ViewModel.IsActive = false;
            
            base.Hide();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // While this director is active, backup, copy, vent optimization, fitting guide and
            // binaural fitting are disabled; other features defer to the base director.
            switch (feature)
            {
                case FittingFeatures.BackupCurrentFitting:
                    return false;

                case FittingFeatures.CopyFitting:
                    return false;

                case FittingFeatures.VentOptimization:
                    return false;

                case FittingFeatures.FittingGuide:
                    return false;

                case FittingFeatures.BinauralFitting:
                    return false;

                default:
                    return base.IsFeatureAvailable(feature);
            }
        }

        #endregion
    }


    public class DataLogReportDirector : ReportDirector
    {
        /// <summary>
        /// Decides whether each side also gets a gain adaptation page.
        /// </summary>
        private readonly bool _includeGainAdaptation;

        public DataLogReportDirector(ProFitFittingController controller, bool includeGainAdaptation)
            : base(controller)
        {
            _includeGainAdaptation = includeGainAdaptation;
        }

        public override string PageTitle
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.DataLogging_ReportOptions_Main);
            }
        }

        protected override IEnumerable<ReportPageViewModel> GetPageViewModels(CompositionContainer rightSideContainer, CompositionContainer leftSideContainer, Size availableContentArea)
        {
            var viewModels = new List<ReportPageViewModel>();

            // Removes the CROS transmitter side, so a transmitter gets no report pages. For
            // example, a binaural fitting with a right transmitter yields pages for the left side
            // only.
            var side = Controller.Model.SupportedSide.RemoveSide(Controller.Model.CrosTransmitterSide);
            foreach (var currentSide in side.GetSingleDormerex2SideIterator())
            {
                var currentSideContainer = currentSide == Side.Right ? rightSideContainer : leftSideContainer;
                // Registers the provider before resolving the view model so its imports can see
                // it; CurrentSide is the combined remaining side held in side, not currentSide.
                currentSideContainer.ComposeExportedValue<ICurrentSideProvider>("InnerSideProvider", new DummySideProvider() { CurrentSide = side });
                DataLogReportMainPageViewModel mainPageVM = currentSideContainer.GetExportedValue<DataLogReportMainPageViewModel>();
                // Activated before it is wrapped, so it is live when the page is shown.
                mainPageVM.IsActive = true;

                var mainPage = new ReportPageViewModel
                {
                    Content = new DataLogReportMainPage(),
                    ContentViewModel = mainPageVM
                };

                viewModels.Add(mainPage);

                // The gain adaptation page follows its side's main page, so the list order is
                // main, gain, main, gain for two sides.
                if (_includeGainAdaptation)
                {
                    DataLogReportGainAdaptationPageViewModel GainAdaptationVM = currentSideContainer.GetExportedValue<DataLogReportGainAdaptationPageViewModel>();
                    GainAdaptationVM.IsActive = true;

                    var GainAdaptation = new ReportPageViewModel
                    {
                        Content = new DataLogReportGainAdaptationPage(),
                        ContentViewModel = GainAdaptationVM
                    };
                    viewModels.Add(GainAdaptation);
                }
            }

            return viewModels;
        }

    }
}
