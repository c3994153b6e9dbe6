/*
 * Decides, for one preset, whether to switch on mid-frequency management once the feedback
 * canceller has initialized. It asks a potential-feedback service, keyed by the preset index, and
 * writes the answer into a boolean adjustment. Each guard returns early, so the adjustment is
 * touched only when every condition holds.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    public class MidFrequencyManagementStateDependsOnFeedbackPotentialRule
    {
        private readonly int _presetIndex;
        private readonly IPotentialFeedbackService _potentialFeedbackService;
        private readonly IAdjustment<bool> _midFrequencyManagementAdjustment;
        public MidFrequencyManagementStateDependsOnFeedbackPotentialRule(int presetIndex, IPotentialFeedbackService potentialFeedbackService, IAdjustment<bool> midFrequencyManagementAdjustment)
        {
            _presetIndex = presetIndex;
            _potentialFeedbackService = potentialFeedbackService.ThrowIfNull(nameof(potentialFeedbackService));
            _midFrequencyManagementAdjustment = midFrequencyManagementAdjustment.ThrowIfNull(nameof(midFrequencyManagementAdjustment));
        }

        public void Apply(bool isDeserializing, FeedbackCancellerInitializationState initializationState)
        {
            // Deserializing loads and any state other than Initialized are skipped, so restored
            // positions stay as they were saved.
            if(isDeserializing) return;
            if(initializationState!= FeedbackCancellerInitializationState.Initialized) return;

            if(!_potentialFeedbackService.DoesFeedbackPotentialExistForPreset(_presetIndex)) return;

            if(!_midFrequencyManagementAdjustment.Enabled) return;

            // The rule only ever turns the feature on: a position that is already true is kept,
            // and when the position is false the service's answer is written, which may leave it
            // false.
            if(_midFrequencyManagementAdjustment.Position) return;

            _midFrequencyManagementAdjustment.Position = _potentialFeedbackService.ShouldEnableMidFrequencyManagementForPreset(_presetIndex);
        }
    }
}
