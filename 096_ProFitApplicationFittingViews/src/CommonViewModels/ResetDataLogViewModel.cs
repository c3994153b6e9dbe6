using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.VirtualFitting.Features.DataLog;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    /// <summary>
    /// Logic for resetting the data log on the hearing aid instrument and any connected media
    /// </summary>
    [Export(typeof(ResetDataLogViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ResetDataLogViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// The command used for resetting the data log.
        /// Exposed on the view model to support separate invocation from the edit menu
        /// </summary>
        public DelegateCommand<ResetDataLogViewModel> Command { get; }

        /// <summary>
        /// Null when no confirmation service is exported; the reset then runs without asking.
        /// </summary>
        private readonly IConfirmResetDataLogServices _confirmResetDataLogServices;

        /// <summary>
        /// Constructs the ResetDataLog view model.
        /// </summary>
        /// <param name="confirmResetDataLogServices">Optional services implementation for confirming data log reset</param>
        /// <param name="context">The binaural fitting context</param>
        [ImportingConstructor]
        public ResetDataLogViewModel([Import(AllowDefault=true)] IConfirmResetDataLogServices confirmResetDataLogServices, IFittingViewModelContext context)
            : base(context)
        {
            // Command parameter is ignored by both handlers; the state is taken from this view
            // model.
            this.Command = new DelegateCommand<ResetDataLogViewModel>(this.ResetDataLog, this.CanResetDataLog);
            _confirmResetDataLogServices = confirmResetDataLogServices;
        }

        /// <summary>
        /// Invoke when the reset data log command has finished.
        /// </summary>
        public event EventHandler CommandFinished;

        /// <summary>
        /// True as soon as any single side within the current fitting side can clear its log; a
        /// side that cannot clear does not disable the command for the other.
        /// </summary>
        internal bool CanResetDataLog(ResetDataLogViewModel parameter)
        {
            foreach (var side in new SideHelper(this.CurrentSide).SingleDormerex2SideIterator)
            {
                if (CanInstrumentResetDataLog(GetInstrument(side)))
                {
                    return true;
                }
            }

            return false;
        }

        internal void ResetDataLog(ResetDataLogViewModel parameter)
        {
            // First, create the list of sides to process: the intersection of current fitting sides and
            // sides on which reset data log is allowed
            SideHelper fittingSidesCanResetDataLog = new SideHelper();
            foreach (var side in new SideHelper(CurrentSide).SingleDormerex2SideIterator)
            {
                if (CanInstrumentResetDataLog(GetInstrument(side)))
                {
                    fittingSidesCanResetDataLog.Add(side.ToFittingSide());
                }
            }
            // Nothing is logged, confirmed or raised, and CommandFinished does not fire, when no
            // side can clear.
            if (fittingSidesCanResetDataLog.IsNone) return;  // Bail if there's nothing to do

            // Give services, if available, a chance to vet the reset operation
            FittingSide fittingSidesToProcess = fittingSidesCanResetDataLog.Side;
            IConfirmResetDataLogServices customerServices = _confirmResetDataLogServices;
            if (customerServices != null)
            {
                // A missing feature or an unset IsDataLoggingEnabled counts as enabled, because
                // only an explicit false compares unequal; such sides are still offered for
                // confirmation.
                Func<IFittingInstrument, bool> isDataLoggingEnabled = instrument =>
                    GetDataLogFeatureIfAvailable(instrument)?.IsDataLoggingEnabled?.Position != false;

                // Sides to confirm are a subset of the clearable sides, restricted to those with
                // logging enabled, so the service can treat them differently from sides whose
                // logging is off.
                SideHelper sidesToConfirm = new SideHelper();
                foreach (var side in new SideHelper(fittingSidesToProcess).SingleDormerex2SideIterator)
                {
                    IFittingInstrument instrument = GetInstrument(side);
                    if (instrument.DataLogSideManager.CanClearDataLog && isDataLoggingEnabled(instrument))
                    {
                        sidesToConfirm.Add(side);
                    }
                }
                // The service's answer replaces the side set; returning None makes the loop below
                // clear nothing, while the transaction and the finished event still happen.
                fittingSidesToProcess = customerServices.ConfirmResetDataLog(
                    fittingSidesToProcess, sidesToConfirm.Side);
            }

            // The session note is built for the sides left after confirmation, so it names exactly
            // the sides that get cleared.
            var transactionContext = new EventTransactionContext(TransactionType.ResetDataLog)
            {
                SessionNotesAdjustmentContext = new SessionNotesAdjustmentContext(
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                        FittingLogicCore.SessionNotes.SessionNotesAdjustment.ResetDataLog), fittingSidesToProcess)
            };
            // All clears happen inside one binaural transaction, so a two-sided reset is recorded
            // as a single event.
            using (FittingDataManager.CreateBinauralEventTransaction(transactionContext))
            {
                // Apply reset data log to all requested sides
                foreach (Side side in new SideHelper(fittingSidesToProcess).SingleDormerex2SideIterator)
                {
                    // Tracking records one entry per side, and only for Left or Right.
                    if (side == PRINOZO.Common.ComponentFramework.Data.Side.Right)
                    {
                        ProFit.DataTracking.TrackData.DataLogActionTaken("Reset Right");
                    }
                    else if (side == PRINOZO.Common.ComponentFramework.Data.Side.Left)
                    {
                        ProFit.DataTracking.TrackData.DataLogActionTaken("Reset Left");
                    }

					BasicLogManager.GetLogger(this.GetType()).Info($"DataLog ({side}) --> Cleared".MakeSummaryString());
                    GetInstrument(side).DataLogSideManager.ClearDataLog(true);
                }
            }

            // Raised after the transaction is disposed, so listeners see the committed state.
            this.CommandFinished?.Invoke(this, EventArgs.Empty);
        }

        private static bool CanInstrumentResetDataLog(IFittingInstrument fittingInstrument)
        {
            return fittingInstrument.DataLogSideManager.CanClearDataLog;
        }

        private static IDataLogFeature GetDataLogFeatureIfAvailable(IFittingInstrument fittingInstrument)
        {
            return fittingInstrument.VirtualHearingAid?.GetComponent<IDataLogFeature>();
        }
    }
}
