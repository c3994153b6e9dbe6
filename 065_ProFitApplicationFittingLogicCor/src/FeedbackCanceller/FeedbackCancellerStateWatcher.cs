using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FeedbackCanceller
{
    /// <summary>
    /// This handles watching the state of the FBC and logging the current state into the adjustment engine.
    /// </summary>
    public class FeedbackCancellerStateWatcher : IDisposable
    {
        private readonly FeedbackCancellerInitializationManager _fbcManager;
        private readonly IFeedbackCancellationFeature _fbcFeature;
        private readonly Side _side;
        private readonly AdjustmentEngine _adjustmentEngine;

        private FeedbackCancellerInitializationState _previousState;

        // FBC status needs to write special logic on how state should be translated into description in session notes
        private readonly Dictionary<FeedbackCancellerInitializationState, ProFitStringKeys> _stringKeyMap =
            new Dictionary<FeedbackCancellerInitializationState, ProFitStringKeys>
            {
                { FeedbackCancellerInitializationState.NotCaptured, ProFitStringKeys.ProFit_Feedback_Canceller },
                { FeedbackCancellerInitializationState.Capturing, ProFitStringKeys.ProFit_Capturing },
                { FeedbackCancellerInitializationState.Captured, ProFitStringKeys.ProFit_Feedback_Canceller_Captured }
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCancellerStateWatcher"/> class.
        /// </summary>
        public FeedbackCancellerStateWatcher(FeedbackCancellerInitializationManager fbcManager, IFeedbackCancellationFeature fbcFeature, Side side, AdjustmentEngine adjustmentEngine)
        {
            _fbcManager = fbcManager;
            _fbcFeature = fbcFeature;
            _side = side;
            _adjustmentEngine = adjustmentEngine;

            // Subscribe to feedback cancellation state changed
            _fbcFeature.FeedbackCancellationInitializationStateChanged += FbcFeature_FeedbackCancellationInitializationStateChanged;
            // The starting state is captured after subscribing, so the first change event compares
            // against the state current at construction. Changes made before construction are
            // never logged.
            _previousState = _fbcFeature.FeedbackCancellerInitializationState;
        }

        /// <summary>
        /// Handles the feedback cancellation state on the feature changed event
        /// </summary>
        private void FbcFeature_FeedbackCancellationInitializationStateChanged(object sender, EventArgs e)
        {
            // A return to NotCaptured resets the manager's trigger source even when the state did
            // not change, so this runs before the change check.
            if (_fbcFeature.FeedbackCancellerInitializationState == FeedbackCancellerInitializationState.NotCaptured)
            {
                _fbcManager.LastUpdateTriggerSource = FeedbackCancellerUpdateSource.None;
            }

            // The event can fire without a real transition. Comparing against the stored state
            // keeps duplicate session note entries out.
            if (_previousState != _fbcFeature.FeedbackCancellerInitializationState)
            {
                // Each state is looked up in the map for both the display and the normalized text.
                // A state without an entry in the map throws here, before any note is written.
                _adjustmentEngine.ProcessSessionAdjustment(new BeforeAfterSessionNotesAdjustmentContext(
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FeedbackCanceller),
                    _side,
                    (UITranslator.GetString(_stringKeyMap[_previousState]),
                     UITranslator.GetString(_stringKeyMap[_fbcFeature.FeedbackCancellerInitializationState])),
                    (UITranslator.GetNormalizedString(_stringKeyMap[_previousState]),
                     UITranslator.GetNormalizedString(_stringKeyMap[_fbcFeature.FeedbackCancellerInitializationState])),
                    null
                ));
                // The stored state is updated only after the note is processed. If processing
                // throws, the next event compares against the same old state again.
                _previousState = _fbcFeature.FeedbackCancellerInitializationState;
            }
        }

        /// <summary>
        /// Unsubscribes from the feature's state changed event.
        /// </summary>
        public void Dispose()
        {
            // Without this, the feature keeps a reference to the watcher and keeps writing session
            // notes after disposal.
            _fbcFeature.FeedbackCancellationInitializationStateChanged -= FbcFeature_FeedbackCancellationInitializationStateChanged;
        }
    }
}
