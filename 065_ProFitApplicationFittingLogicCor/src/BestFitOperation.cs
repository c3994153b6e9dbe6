/*
 * Runs one best-fit style operation on a fitting instrument by wrapping a caller-supplied fitting
 * delegate in the bookkeeping around it. Run takes the override target or generates one. It stops
 * early when a valid target is required but missing, can force reserve-gain prompts to answer yes,
 * and logs the opposite side's audiogram and the formula. It then opens an undo and session-notes
 * transaction. Inside it, the starting and complete events bracket the delegate call, and the
 * frequency-translation state is compared before and after for tracking. The custom-preset reload
 * runs last, outside that scope.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.Common.ComponentFramework;
using ProFit.DataTracking;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Performs the Best Fit, TargetFit, and BestFit Single logic.
    /// </summary>
    internal class BestFitOperation
    {

        /// <summary>
        /// Does the actual fitting. The target is null when the operation does not require a valid
        /// one and none was produced. The opposite ear's air-conduction thresholds are null if the
        /// patient-information feature or that audiogram is absent.
        /// </summary>
        public delegate void BestFitDelegate(IVirtualHearingAid vha, ITarget target, AudiogramSpectrum otherSideACAudiogramCurve);


        private readonly BestFitter _bestFitter;

        private readonly BestFitMode _bestFitMode;
        
        private readonly bool _requiresValidTarget;
        
        private readonly bool _forceUseOfReserveGain;
        
        private readonly BestFitDelegate _bestFitImpl;
        
        /// <summary>
        /// When null, Run generates the target from the hearing aid's target-generation service
        /// instead.
        /// </summary>
        private readonly Func<ITarget> _generateTargetOverride;

        /// <summary>
        /// Creates a new instance of the <see cref="BestFitOperation"/> class.
        /// </summary>    
        /// <param name="bestFitMode">The mode.</param>
        /// <param name="requiresValidTarget">true if the best fit operation requires a valid target; false otherwise.</param>
        /// <param name="forceUseOfReserveGain"><c>true</c> to automatically and silently assume yes response
        /// to reserve gain prompt whenever it is relevant.</param>
        /// <param name="bestFitImpl">The best fit operation delegate.</param>
        /// <param name="generateTargetOverride">A function to optionally override the generation of the target used for this operation.</param>
        public BestFitOperation(BestFitter bestFitter,
            BestFitMode bestFitMode,
            bool requiresValidTarget,
            bool forceUseOfReserveGain,
            BestFitDelegate bestFitImpl,
            Func<ITarget> generateTargetOverride)
        {
            _bestFitter = bestFitter;
            _bestFitMode = bestFitMode;
            _requiresValidTarget = requiresValidTarget;
            _forceUseOfReserveGain = forceUseOfReserveGain;
            _bestFitImpl = bestFitImpl;
            _generateTargetOverride = generateTargetOverride;
        }

        /// <summary>
        /// Added to the reserve-gain override event only when forcing is on, so every reserve-gain
        /// check during the run is answered yes.
        /// </summary>
        private void BestFitter_OperationOverrideUseOfReserveGain(ref bool allow)
        {
            allow = true;
        }

        /// <summary>
        /// Logs the audiogram of the side opposite fi.Side, labelled with the mode and this side,
        /// then the current fitting-formula position under the mode's name.
        /// </summary>
        private static void LogRelevantInfo(IFittingInstrument fi, BestFitMode bestFitMode)
        {
            // Log Audiograms
            var of = fi.VirtualHearingAid.GetComponent<IPatientInformationFeature>();
            CommonFittingDataFunctions.LogAudiogram(LoggingExtensions.MakeSummaryString($"{bestFitMode} ({fi.Side})"), of.GetAudiogramForSide(fi.Side.OtherSide()));

            var fcf = fi.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();
            CommonFittingDataFunctions.LogFittingFormula(bestFitMode.ToString(), fcf.FittingFormula.Position);
        }

        public void Run(IFittingInstrument fi)
        {
            // Clears any remembered reserve-gain prompt answer so a previous run cannot decide
            // this one.
            _bestFitter.ResetReserveGainPromptCache();

            bool usingTargetOverride = _generateTargetOverride != null;

            var tgs = fi.VirtualHearingAid.GetComponent<ITargetGenerationService>();
            var starNormalPresetIndex = fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().GetStarNormalPresetIndex();

            // The generated target uses the star-normal preset, the four listed levels, and the
            // instrument's coupler, level unit and input stimulus.
            ITarget target = usingTargetOverride ? _generateTargetOverride() : tgs.GenerateTarget(starNormalPresetIndex, new[] { 50, 65, 80, 200 },
                fi.ModelAndTargetParameters.Coupler, fi.ModelAndTargetParameters.LevelUnit, fi.ModelAndTargetParameters.InputStimulus);

            // This return happens before the handler is added, before logging and before any
            // transaction, so a missing target leaves nothing changed.
            if (_requiresValidTarget && target == null)
            {
                return;
            }

            if (_forceUseOfReserveGain)
            {
                _bestFitter.OperationOverrideUseOfReserveGain += BestFitter_OperationOverrideUseOfReserveGain;
            }

            // Log the audiogram and fitting formula being used
            LogRelevantInfo(fi, _bestFitMode);

            // Start transaction.
            int? presetIndex = _bestFitMode.IsSingle() ? fi.CurrentPresetIndex : (int?)null;
            var side = fi.Side.ToFittingSide();

            // The session note is tied to the current preset only for single modes (for example
            // TargetFitSingle); other modes pass null.
            var eventTransactionContext = new EventTransactionContext(TransactionType.UndoAndSessionNotesOnly)
                {
                SessionNotesAdjustmentContext = new SessionNotesAdjustmentContext
                        (new SessionNotesAdjustmentDetails(
                            BestFitter.GetSessionNotesFeatureForBestFitMode(_bestFitMode),
                            BestFitter.GetUndoTextStringKeyForBestFitMode(_bestFitMode),
                            SessionAdjustmentCategory.EnvironmentChange,
                            null,
                            BestFitter.GetSessionAdjustmentCategoryForBestFitMode(_bestFitMode),
                            presetIndex
                        ),
                        side),
                UndoText = BestFitter.GetUndoTextForBestFitMode(_bestFitMode)
            };
            // Everything from the starting event through the complete event happens inside this
            // transaction scope.
            using (fi.CreateEventTransaction(eventTransactionContext))
            {
                var args = new BestFitStartingEventArgs(fi, _bestFitMode, fi.CurrentPresetIndex);
                _bestFitter.FireBestFitStarting(args);

                // Capture frequency translation enabled state before best fit pro op
                var feature = fi.VirtualHearingAid.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[fi.CurrentPresetIndex];
                // Null when the instrument has no frequency-translation feature, which later makes
                // tracking skip.
                bool? frequencyTranslationEnabledStateAtStart = feature?.IsFrequencyTranslationEnabled.Position;

                AudiogramSpectrum otherSideACAudiogramCurve = fi.VirtualHearingAid.GetComponent<IPatientInformationFeature>()?.GetAudiogramForSide(fi.Side.OtherSide())?.AirConductionThresholds;

                // perform the operation.
                _bestFitImpl(fi.VirtualHearingAid, target, otherSideACAudiogramCurve);

                // Since Best Fit Pro now also uses fine tuner, set this value to false
                var fittingConfigurationFeature = fi.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>();
                // Cleared after the delegate runs, so the flag reads false whatever the delegate
                // set.
                if (fittingConfigurationFeature != null)
                {
                    fittingConfigurationFeature.IsChangedByBestFitPro = false;
                }

                // Removed before the complete event fires, so that event's listeners and later
                // runs are not forced to use reserve gain.
                _bestFitter.OperationOverrideUseOfReserveGain -= BestFitter_OperationOverrideUseOfReserveGain;

                TrackFrequencyTranslationValue(feature, frequencyTranslationEnabledStateAtStart);

                // The preset index is read again here, so it reflects the preset that is current
                // after the delegate ran.
                var args2 = new BestFitCompleteEventArgs(fi, _bestFitMode, fi.CurrentPresetIndex);
                _bestFitter.FireBestFitComplete(args2);
            }

            // Runs only after the transaction scope has been disposed.
            _bestFitter.ReloadCustomPresetIfNecessary(_bestFitMode);
        }

        /// <summary>
        /// Records a tracking event only when a start state was captured and the enabled state
        /// changed; for example, false before and true after tracks true, while true before and
        /// true after records nothing.
        /// </summary>
        private static void TrackFrequencyTranslationValue(IFrequencyTranslationFeaturePreset feature, bool? dtFrequencyTrackingState)
        {
            if (dtFrequencyTrackingState.HasValue && feature != null)
            {
                bool frequencyTranslationEnabledStateAfter = feature.IsFrequencyTranslationEnabled.Position;
                if (dtFrequencyTrackingState != frequencyTranslationEnabledStateAfter)
                {
                    TrackData.TrackFrequencyTranslationAutoEnabled(frequencyTranslationEnabledStateAfter);
                }
            }
        }
    }
}
