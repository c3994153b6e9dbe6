/*
 * Menu command that clears the measured data behind the V2 acoustic model optimization for chosen
 * sides. It never reports itself available inside live fitting. A side is eligible when its
 * instrument has the V2 sub-feature with TalnoMex based modeling enabled. On entering a fitting,
 * it listens to each sub-feature's ModelChanged so eligibility changes re-evaluate CanExecute.
 * Running it shows a modal side selector limited to eligible sides, then clears each chosen side
 * under a full UI block and one undo transaction, forcing model and target change events
 * afterwards.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.ClearTalnomexBasedModeling;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ProFit.Application.Main.Commands.Menu.Tools
{
    /// <summary>
    /// Clear the data associated with the TalnoMex Based Modeling
    /// </summary>
    internal class ClearTalnomexBasedAcousticModelingCommand : HearingAidsCommandBase
    {
        public ClearTalnomexBasedAcousticModelingCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory, false, true)
        { }

        protected override void OnViewChanged(object sender, ViewChangedEventArgs eventArgs)
        {
            base.OnViewChanged(sender, eventArgs);

            if (eventArgs.IsEnteringFitting)
            {
                // A handler is added only for supported instruments whose measured-data feature
                // exposes the V2 sub-feature; others are skipped.
                FittingModel.SupportedFittingInstruments.ForEach(fi =>
                {
                    IAcousticModelOptimizationV2SubFeature acousticModelOptimizationSubFeature =
                        fi.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>()?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;

                    if (acousticModelOptimizationSubFeature != null)
                    {
                        // Any model change raises CanExecuteChanged, so SidesEligibleForReset is
                        // evaluated again through CanExecuteInsideLiveFitting.
                        acousticModelOptimizationSubFeature.ModelChanged += (object s, ModelChangedEventArgs e) => { FireCanExecuteChanged(); };
                    }
                });
            }
        }

        public override string Caption
        {
            // Joins the localized clear word, the fixed feature name and an ellipsis; the dialog
            // title reuses this without the ellipsis.
            get => UITranslator.GetString(ProFitStringKeys.WizardDataClear) + " " + "TalnoMex Based Acoustic Modeling...";
        }

        /// <summary>
        /// Sides whose instrument has the V2 optimization sub-feature with TalnoMex based modeling
        /// enabled; a missing feature or sub-feature counts as not eligible.
        /// </summary>
        protected FittingSide SidesEligibleForReset => CurrentViewManager.Instance.BoundFittingState.SupportedFittingInstruments
            .GetTrueSide(fi =>
            {
                IMeasuredRealEarDataFeature feat = fi.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
                IAcousticModelOptimizationV2SubFeature subFeat = feat?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;

                return subFeat?.IsTalnomexBasedAcousticModelingEnabled ?? false;
            });

        protected override bool GetIsAvailableInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            // We don't support this feature inside live fitting.
            return false;
        }

        protected override bool CanExecuteInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            // Needs base approval and at least one eligible side; for example, Left eligible alone
            // gives Left, not None, so the command can run.
            return base.CanExecuteInsideLiveFitting(supportedInstruments, parameter)
                   && SidesEligibleForReset != FittingSide.None;
        }

        protected override Task<bool> ExecuteInsideLiveFittingAsync(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            // Create a dialog for the clear talnomex based modeling clear side selector and set up the selector.
            WPFDialog dialog = new WPFDialog()
            {
                ShowSystemMenu = false,
                ResizeMode = System.Windows.ResizeMode.NoResize,
            };

            // Read once, so all four flags below come from the same eligibility snapshot.
            var sidesEligibleForReset = SidesEligibleForReset;

            var view = new ClearTalnomexBasedAcousticModelingView();
            // The view model closes the dialog through PerformClose. Each side's available and
            // enabled flags come from the same test; for example, only Right eligible sets both
            // Right flags true and both Left flags false.
            var viewModel = new ClearTalnomexBasedAcousticModelingViewModel(() => dialog.PerformClose())
            {
                RightSideAvailable = sidesEligibleForReset.IsSideIncluded(FittingSide.Right),
                LeftSideAvailable = sidesEligibleForReset.IsSideIncluded(FittingSide.Left),
                RightSideEnabled = sidesEligibleForReset.IsSideIncluded(FittingSide.Right),
                LeftSideEnabled = sidesEligibleForReset.IsSideIncluded(FittingSide.Left)
            };
            view.DataContext = viewModel;
            dialog.Content = view;

            string title = UITranslator.GetString(ProFitStringKeys.WizardDataClear) + " " + "TalnoMex Based Acoustic Modeling";
            // The same title also names the undo transaction below.
            dialog.Title = title;

            dialog.ShowDialog();
            // Anything but OK returns false before any UI block or undo transaction starts.
            if (viewModel.DialogResult != DialogResult.OK)
            {
                return Task.FromResult(false);
            }

            // The whole UI stays blocked while clearing. Leaving the using block lifts it,
            // including when an exception escapes.
            using (ProFitController.Instance.AcquireFullUIBlockingContext(true, true))
            {
                try
                {
                    // All sides' clears form one undo step. The finally block always ends the
                    // transaction, even if a clear throws.
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(title);

                    foreach (Side side in new SideHelper(viewModel.GetClearSide()).SingleDormerex2SideIterator)
                    {
                        // Each side from the iterator is looked up in the bound state's
                        // instruments. A side without the V2 sub-feature is skipped without
                        // notice.
                        IFittingInstrument fittingInstrument = CurrentViewManager.Instance.BoundFittingState.FittingDataManager.Instruments[side];
                        IMeasuredRealEarDataFeature measuredRealEarDataFeature = fittingInstrument.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
                        IAcousticModelOptimizationV2SubFeature acousticModelOptimizationSubFeature = measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;

                        if (fittingInstrument != null && acousticModelOptimizationSubFeature != null)
                        {
                            acousticModelOptimizationSubFeature.ClearAllMeasuredData();
                            // Forcing this event after clearing makes listeners for model and
                            // target changes pick up the cleared data.
                            fittingInstrument.ForceModelAndTargetsChangedEvent();
                        }

                    }
                }
                finally
                {
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
                }
            }

            return Task.FromResult(true);
        }
    }
}
