/*
 * Holds per-side bindings of fitting instruments and their feedback-canceller features, and runs
 * feedback-canceller operations over them. BindToInstrument fills or empties both pairs and
 * SupportedSide for a side, and the other methods read that shared state, so binding must happen
 * first. ClearFeedbackCancellerAsync starts a clear task on each eligible live instrument and
 * awaits them all inside a transaction. CreateTalnomexDataTrackingTransaction captures the
 * initialization states now and records before and after data when its delegate runs.
 * AutoAdjustIfNecessary moves feedback bands below max stable gain on captured MNR instruments, if
 * the user preference allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.DataTracking;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FeedbackCanceller
{
    /// <summary>
    /// EA FBC Subroutines supporting VirtualFitting.
    /// </summary>
    public class FeedbackCancellerSubroutines : IFeedbackCancellerSubroutines
    {
        /// <summary>
        /// Rejected if null at construction, because every clear and every auto-adjust opens a
        /// transaction through it.
        /// </summary>
        private readonly IBinauralEventTransactionManager _transactionManager;
        /// <summary>
        /// Kept in step with _instruments by BindToInstrument: for a given side, both are either
        /// set together or nulled together.
        /// </summary>
        private readonly Pair<IFeedbackCancellationFeature> _feedbackCancellationFeatures = new Pair<IFeedbackCancellationFeature>();
        private readonly Pair<IFittingInstrument> _instruments = new Pair<IFittingInstrument>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCancellerSubroutines"/> class.
        /// </summary>
        public FeedbackCancellerSubroutines(IBinauralEventTransactionManager transactionManager)
        {
            _transactionManager = transactionManager.ThrowIfNull(nameof(transactionManager));
        }

        /// <summary>
        /// Identify the supported sides of FBC.
        /// </summary>
        public FittingSide SupportedSide { get; private set; }

        /// <summary>
        /// Clear FBC.
        /// </summary>
        public async Task ClearFeedbackCancellerAsync(FittingSide onSide)
        {
            // The whole set of clears runs inside one transaction of this type on the requested
            // side.
            var transactionContext = new EventTransactionContext(TransactionType.FittingDataChangedSupression);

            using (_transactionManager.CreateTransactionOnSide(transactionContext, onSide))
            {
                var tasks = new List<Task>();

                foreach (var fittingInstrument in _instruments.ViewFrom(onSide))
                {
                    // An instrument is skipped, with no task added, if it is offline or its
                    // controller does not support the initialization service. If every instrument
                    // is skipped, the list stays empty and WhenAll completes at once.
                    if (!fittingInstrument.CanCommunicateWithLiveInstrument ||
                        fittingInstrument.MarketedHearingAidController.HearingAidController.IsComponentSupported<IFeedbackCancellationInitializationService>(false) == false)
                        continue;

                    // Each task is built for the instrument's own side and queued on that
                    // instrument's own TaskRunner, so both sides' clears are started before
                    // anything is awaited.
                    var actualTask = new TaskClearFeedbackCanceller(fittingInstrument.Side);
                    tasks.Add(fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(actualTask));
                }

                // A failure of any clear task is logged as a warning and not rethrown, so the
                // caller sees the method complete and the transaction is still disposed.
                try
                {
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    BasicLogManager.GetLogger("FBCAffectedFeature").Warn("Failed to clear FBC feature.", e);
                }
            }
        }

        /// <summary>
        /// This creates a transaction that will track the setting of talnomex data and will collect the data associated with
        /// the action.
        /// </summary>
        public DisposableTransaction CreateTalnomexDataTrackingTransaction(FittingSide onSide, CancellationToken cancelToken)
        {
            // Grab the states from each side
            var originalStates = _feedbackCancellationFeatures.Convert(f => f.FeedbackCancellerInitializationState);

            // The delegate reads the after-state only when it runs, while originalStates was
            // captured above at creation time. If the token is cancelled by then, nothing is
            // tracked.
            return new DisposableTransaction(() =>
                {
                    // If the action has been cancelled then abort data tracking
                    if (cancelToken.IsCancellationRequested)
                        return;

                    // The sides used for tracking are those whose instruments can reach a live
                    // device, not onSide itself; onSide is only recorded as the Side string. For
                    // example, with onSide Both and only Left connected, only Left data is
                    // collected.
                    var side = _instruments.GetTrueSide(fi => fi.CanCommunicateWithLiveInstrument);
                    TrackData.TrackFBCParameterData(new TrackData.FBCInitializationParameterData
                    {
                        Side = onSide.ToString(),
                        InitializedStateBefore = originalStates.ViewFrom(side).Convert(state => state.ToString()),
                        InitializedStateAfter = _feedbackCancellationFeatures.ViewFrom(side).Convert(feature => feature.FeedbackCancellerInitializationState.ToString()),
                        InstrumentSerializedData = _instruments.ViewFrom(side).Convert(fi =>
                        {
                            // If the controller, the service or its diagnostic data is missing,
                            // the serialized entry for that side is null.
                            var service = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<IFeedbackCancellationInitializationService>();
                            return service?.FeedbackCancellerDiagnosticData?.ToString();
                        }),
                        MemoryEnvironments = _instruments.ViewFrom(side).Convert<IReadOnlyList<string>>(fi =>
                            fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>()
                                .FeaturePresets.Select(p => p.Environment.Position.ToString()).ToList())
                    });
                }
            );
        }

        /// <summary>
        /// This method determines if the MNR environment should be automatically adjusted to new max gain value.
        /// </summary>
        /// <param name="onSide">The side to perform this on.</param>
        public void AutoAdjustIfNecessary(FittingSide onSide)
        {
            // The preference is read on every call, so a change takes effect on the next
            // adjustment.
            var generalUserPreferences = new GeneralTabUserPreferencesFacade();

            // When auto gain adjust is off, the method returns before any transaction is opened.
            if (!generalUserPreferences.ApplyAutoGainAdjust)
                return;

            // The context carries an undo text and uses the all-except-session-notes transaction
            // type, so these gain changes stay out of session notes.
            var eventTransactionContext = new EventTransactionContext(TransactionType.AllExceptSessionNotes)
            {
                UndoText = UITranslator.GetString(ProFitStringKeys.ProFit_AutoGainAdjustment_Undo_Text)
            };

            using (_transactionManager.CreateTransactionOnSide(eventTransactionContext, onSide))
            {
                // Only sides that are both requested and bound are visited. For example, onSide
                // Both with only Right bound gives just Right.
                foreach (var side in onSide.Intersect(SupportedSide).GetSingleDormerex2SideIterator())
                {
                    var instrument = _instruments[side];
                    if (!instrument.CanCommunicateWithLiveInstrument)
                        continue;

                    var feature = _feedbackCancellationFeatures[side];
                    var soInitializationState = feature.FeedbackCancellerInitializationState;
                    // A null VirtualHearingAid makes the comparison false, so the instrument is
                    // treated as not MNR.
                    var isMNR = instrument.VirtualHearingAid?.SupportsMNR() == true;

                    // Both conditions must hold; an uncaptured or non-MNR side is left unchanged.
                    if (isMNR && soInitializationState == FeedbackCancellerInitializationState.Captured)
                    {
                        var maxGain = instrument.MaxStableGainDataProvider;

                        // Every preset reported as having potential feedback is adjusted, one at a
                        // time.
                        foreach (var preset in instrument.GetAllPresetsWithPotentialFeedback())
                        {
                            // Calculate Max Stable Gain (MSG) Auto Adjust value for each pointer
                            maxGain.MoveFeedbackBandsBelowMaxStableGainForPreset(preset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method allows the binding of a feature to the instrument. This must be normally done after
        /// the instrument is created.
        /// </summary>
        public void BindToInstrument(IFittingInstrument instrument, Side side)
        {
            // A null instrument, or one without a virtual hearing aid or feature, yields null and
            // takes the unbind branch.
            var feature = instrument?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();

            if (feature != null)
            {
                _instruments[side] = instrument;
                _feedbackCancellationFeatures[side] = feature;
                // The side is added to SupportedSide, which limits the sides AutoAdjustIfNecessary
                // will visit.
                SupportedSide = SupportedSide.AddSide(side);
            }
            else
            {
                // Both pairs are cleared for the side so a stale instrument or feature cannot be
                // reached through the indexers, and the side leaves SupportedSide.
                _instruments[side] = null;
                _feedbackCancellationFeatures[side] = null;
                SupportedSide = SupportedSide.RemoveSide(side);
            }
        }
    }
}
