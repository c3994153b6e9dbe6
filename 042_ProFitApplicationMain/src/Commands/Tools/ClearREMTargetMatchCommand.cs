/*
 * Command that clears automatic real-ear measurement data for the sides the user confirms in a
 * dialog. It is available only when the base checks pass, the fitting model can perform or review
 * REM target match, at least one side has measured real-ear data active, and the active fitting
 * view supports measured real-ear speech. Availability is re-raised when the UseRealEarFile
 * preference or an instrument's measured-active flag changes. Outside a live fitting the same
 * checks and execution run against the fitting model's supported instruments, as long as a local
 * surrogate or offline file side exists. The clearing runs inside one binaural event transaction
 * that carries session notes and undo text.
 */
namespace ProFit.Application.Main.Commands.Tools
{
    using Application.FittingLogicCore;
    using Shared.Framework.MVVM;
    using ProFitStringEnums;
    using Application.MVC;
    using Framework.Components;
    using Resources.GlobalResources;
    using Application.FittingViews.AutoRealEar;
    using System.Threading.Tasks;
    using Framework.Communications.Interfaces;
    using Application.GlobalViews.Toast;
    using DataTracking;
    using Application.FittingLogicCore.EventTransactions;
    using Framework.Preferences.UserPreferences;
    using Framework.Preferences.UserPreferencesLogicCore;
    using Application.FittingLogicCore.SessionNotes;
    using Zenrovio.Shared.Framework.MVVM;

    internal class ClearREMTargetMatchCommand : HearingAidsCommandBase
    {
        public ClearREMTargetMatchCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory, true, true)
        {
            // Only UseRealEarFile changes re-raise IsAvailable, as filtered in
            // OnUserPreferenceChanged.
            UserPreferencesManagerProxy.Manager.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        private void OnUserPreferenceChanged(UserPreference userPreference)
        {
            if (userPreference == UserPreference.UseRealEarFile)
            {
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        protected override void OnViewChanged(object sender, ViewChangedEventArgs eventArgs)
        {
            base.OnViewChanged(sender, eventArgs);
            // Each entry into a fitting hooks every supported instrument that has a measurement
            // manager, so toggling a side's measured-active flag re-evaluates availability.
            // Instruments without a manager are skipped.
            if (eventArgs.IsEnteringFitting)
            {
                FittingModel.SupportedFittingInstruments.ForEach(i =>
                {

                    if (i.AutoRealEarMeasurementDataManager != null)
                    {
                        i.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActiveChanged += (s, e) => OnPropertyChanged(nameof(IsAvailable));
                    }
                });
            }
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.Clear) + " " + UITranslator.GetString(ProFitStringKeys.TargetsPostEAR) + "...";

        /// <summary>
        /// Returns the sides whose manager reports measured real-ear data as active; a missing
        /// manager counts as inactive. For example, left active and right without a manager gives
        /// Left only, and a null pair gives None.
        /// </summary>
        protected FittingSide GetSidesEligibleForReset(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            if (supportedInstruments is null)
            {
                return FittingSide.None;
            }

            return supportedInstruments.GetTrueSide(fi => fi.AutoRealEarMeasurementDataManager?.IsMeasuredRealEarActive ?? false);
        }

        /// <summary>
        /// The conditions are checked in order. Any failure, including an active view that is not
        /// an IFittingView, yields false.
        /// </summary>
        protected override bool GetIsAvailableInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            if (base.GetIsAvailableInsideLiveFitting(supportedInstruments))
            {
                if (FittingModel.CanPerformREMTargetMatch || FittingModel.CanReviewREMTargetMatch)
                {
                    var sides = this.GetSidesEligibleForReset(supportedInstruments);
                    if (sides != FittingSide.None)
                    {
                        if (AppController.Instance.ActiveView is IFittingView fittingView)
                        {
                            return fittingView.SupportsFeature(FittingFeatures.MeasuredRealEarSpeech);
                        }
                    }
                }
            }
            return false;
        }

        protected override Task<bool> ExecuteInsideLiveFittingAsync(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            var dialog = new WPFDialog {ShowSystemMenu = false, ResizeMode = System.Windows.ResizeMode.NoResize};
            // Computed once before the dialog opens, so the side choices reflect the state at that
            // moment.
            var sidesEligibleForReset = GetSidesEligibleForReset(supportedInstruments);
            var view = new ClearRealEarMeasurementView();

            // A side is shown and enabled only when it is eligible. The callback lets the view
            // model close the dialog.
            var viewModel = new ClearRealEarMeasurementViewModel(() => dialog.PerformClose())
            {
                RightSideAvailable = sidesEligibleForReset.IsSideIncluded(FittingSide.Right),
                LeftSideAvailable = sidesEligibleForReset.IsSideIncluded(FittingSide.Left),
                RightSideEnabled = sidesEligibleForReset.IsSideIncluded(FittingSide.Right),
                LeftSideEnabled = sidesEligibleForReset.IsSideIncluded(FittingSide.Left),
                ClearAutoRealEarMeasurementWarningText = UITranslator.GetString(ProFitStringKeys.ClearAutoRealEarMeasurementWarning)
            };

            view.DataContext = viewModel;
            dialog.Content = view;

            var title = UITranslator.GetString(ProFitStringKeys.Clear) + " " + UITranslator.GetString(ProFitStringKeys.TargetsPostEAR);
            dialog.Title = title;
            dialog.ShowDialog();
            // Any result other than Ok returns false and clears nothing.
            if (viewModel.DialogResult != DialogResult.Ok)
            {
                return Task.FromResult(false);
            }

            // The full UI block covers the tracking, the transaction and the clearing, and ends
            // when the using block exits.
            using (ProFitController.Instance.AcquireFullUIBlockingContext())
            {
                TrackData.TrackAutoRealEarClearDataOkClicked();
                // The sides picked in the dialog are used both for the session notes entry and for
                // the loop below.
                FittingSide cleared = viewModel.GetClearSide();
                EventTransactionContext context = new EventTransactionContext(TransactionType.ClearAutoRealEar);
                // The session note pairs the displayed title with its normalized-string form and
                // records which sides were cleared.
                context.SessionNotesAdjustmentContext = new SessionNotesAdjustmentContext(SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                                    SessionNotesAdjustment.MeasuredRealEar,
                                    (title,
                                    UITranslator.GetNormalizedString(ProFitStringKeys.Clear) + " " + UITranslator.GetNormalizedString(ProFitStringKeys.TargetsPostEAR))),
                                    cleared);
                context.UndoText = title;

                // Every side is cleared inside this binaural transaction, which is disposed only
                // after the loop finishes.
                using (var transaction = CurrentViewManager.Instance.BoundFittingState.FittingDataManager.CreateBinauralEventTransaction(context))
                {
                    // Visits each single side contained in cleared. A side whose instrument or
                    // measurement manager is null is skipped.
                    foreach (PRINOZO.Common.ComponentFramework.Data.Side s in cleared.GetSingleDormerex2SideIterator())
                    {
                        IFittingInstrument instrument = CurrentViewManager.Instance.BoundFittingState.FittingDataManager.Instruments[s];
                        if (instrument != null)
                        {
                            //Reset AutoREM
                            instrument.AutoRealEarMeasurementDataManager?.ClearAutoRealEarMeasurement();
                        }
                    }
                }
            }

            return Task.FromResult(true);
        }

        protected override bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // A null FittingModel yields false, and because && short-circuits, the inner check is
            // not run.
            return (FittingModel?.IsAnySupportedSide(
                FittingInstrumentSource.LocalSurrogate,
                FittingInstrumentSource.OfflineFile) ?? false) && isAvailableTemp(programmer, selectedAids);

            // Ignores its arguments and repeats the live-fitting check against the fitting model's
            // supported instruments.
            bool isAvailableTemp(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
            {
                return this.GetIsAvailableInsideLiveFitting(this.FittingModel.SupportedFittingInstruments);
            }
        }

        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // Reuses the live-fitting dialog and clearing. That method never reads its parameter,
            // so passing null changes nothing.
            return this.ExecuteInsideLiveFittingAsync(this.FittingModel.SupportedFittingInstruments, null);
        }
    }
}
