/*
 * Keeps one side's feedback cancellation sensitivity in step with the environment adjustment.
 * Apply hands the new environment to SetFeedbackCancellationSensitivity, which stores it. Outside
 * deserialization and preset movement, it then lets UpdateFeedbackCancellationSensitivity set Low
 * or High. The two sides are linked through the other-side properties, which are assigned after
 * construction. _isExchangingWithOtherSide stops the calls between the sides from looping.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    /// <summary>
    /// Chooses the sensitivity of a preset from its environment: Low for music (a music environment or dedicated
    /// music), and, where the product allows it, for other presets without feedback potential; High otherwise and
    /// whenever frequency translation is on in the preset. Both sides of a binaural fitting take Low only when both
    /// qualify, and a change on one side brings the other side's preset into step. Nothing is chosen while a session is
    /// loaded or presets are moved.
    /// </summary>
    public class FeedbackCancellationSensitivityDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, FeedbackCancellationSensitivity>
    {
        /// <summary>
        /// Apart from the feedback cancellation preset, these may be null. A missing one means no
        /// transaction, no preset movement, no dedicated music, no frequency translation and no
        /// feedback potential answer.
        /// </summary>
        private readonly IMecoFeaturePreset _mecoFeaturePreset;
        private readonly IFeedbackCancellationFeaturePreset _feedbackCancellationFeaturePreset;
        private readonly IPotentialFeedbackService _potentialFeedbackService;
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        private readonly bool _canSetLowSensitivityForNonMusic;
        private readonly IPresetMovementListener _presetMovementListener;
        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationFeaturePreset;

        /// <summary>
        /// The last environment seen; it is stored even when no position is set, so later updates
        /// and checks use it.
        /// </summary>
        private EnvironmentName _environment;
        /// <summary>
        /// True while this side calls into the other side; calls that come back meanwhile answer
        /// for this side alone or return at once.
        /// </summary>
        private bool _isExchangingWithOtherSide;

        public FeedbackCancellationSensitivityDependsOnEnvironmentRule(
            IMecoFeaturePreset mecoFeaturePreset,
            IFeedbackCancellationFeaturePreset feedbackCancellationFeaturePreset,
            IPotentialFeedbackService potentialFeedbackService,
            IModelChangedEventSuppressor modelChangedEventSuppressor,
            bool canSetLowSensitivityForNonMusic,
            IPresetMovementListener presetMovementListener,
            IAdjustment<TelecoilAndMicrophoneAttenuationLevel> ear2EarCoilAndPhoneStreamingMicrophoneAttenuation,
            IFrequencyTranslationFeaturePreset frequencyTranslationFeaturePreset)
        {
            _mecoFeaturePreset = mecoFeaturePreset;
            _feedbackCancellationFeaturePreset = feedbackCancellationFeaturePreset.ThrowIfNull(nameof(feedbackCancellationFeaturePreset));
            _potentialFeedbackService = potentialFeedbackService;
            _modelChangedEventSuppressor = modelChangedEventSuppressor;
            _canSetLowSensitivityForNonMusic = canSetLowSensitivityForNonMusic;
            _presetMovementListener = presetMovementListener;
            _frequencyTranslationFeaturePreset = frequencyTranslationFeaturePreset;
        }

        /// <summary>
        /// When this is null or not an IFeedbackCancellationSensitivityCalculator, this side
        /// decides alone and updates no other side.
        /// </summary>
        public IFeedbackCancellationFeaturePreset OtherSideFeedbackCancellationFeaturePreset { get; set; }

        public IPresetMovementListener OtherSidePresetMovementListener { get; set; }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<FeedbackCancellationSensitivity> affectedAdjustment)
        {
            SetFeedbackCancellationSensitivity(positionChangeInfo.NewPosition, positionChangeInfo.IsDeserializing);
        }

        public void SetFeedbackCancellationSensitivity(EnvironmentName environment, bool isDeserializing)
        {
            _environment = environment;
            // The environment is kept before this return, so loading or moving presets sets no
            // position, yet later updates see the right environment.
            if (isDeserializing || _presetMovementListener?.IsPresetMovementInProgress == true)
            {
                return;
            }

            UpdateFeedbackCancellationSensitivity(environment);
        }

        public void UpdateFeedbackCancellationSensitivity(EnvironmentName environment)
        {
            _environment = environment;
            var sensitivity = _feedbackCancellationFeaturePreset.FeedbackCancellationSensitivity;
            // Nothing is set during an exchange with the other side, without a sensitivity
            // adjustment, or when it is disabled.
            if (_isExchangingWithOtherSide || sensitivity == null || !sensitivity.Enabled)
            {
                return;
            }

            using (_modelChangedEventSuppressor?.BeginTransaction())
            {
                sensitivity.TrySetPosition(DoesPresetQualifyForLowSensitivity() ? FeedbackCancellationSensitivity.Low : FeedbackCancellationSensitivity.High);
            }

            // After its own change, this side asks the other side to recompute, unless that side
            // is moving presets. The finally block clears the flag even if the call throws.
            if (OtherSidePresetMovementListener?.IsPresetMovementInProgress != true && OtherSideFeedbackCancellationFeaturePreset is IFeedbackCancellationSensitivityCalculator otherSide)
            {
                _isExchangingWithOtherSide = true;
                try
                {
                    otherSide.UpdateFeedbackCancellationSensitivity();
                }
                finally
                {
                    _isExchangingWithOtherSide = false;
                }
            }
        }

        /// <summary>
        /// The other side is asked only once per exchange: while it asks back, this side answers for itself alone.
        /// </summary>
        public bool DoesPresetQualifyForLowSensitivity()
        {
            // Suppose this side is on Music and the other is non-music without the low-sensitivity
            // capability. This side qualifies, so the other side is asked, and its false makes the
            // answer High. A side that does not qualify never asks the other.
            var qualifies = DoesThisSideQualifyForLowSensitivity();
            if (!qualifies || _isExchangingWithOtherSide || !(OtherSideFeedbackCancellationFeaturePreset is IFeedbackCancellationSensitivityCalculator otherSide))
            {
                return qualifies;
            }

            _isExchangingWithOtherSide = true;
            try
            {
                return otherSide.DoesPresetQualifyForLowSensitivity();
            }
            finally
            {
                _isExchangingWithOtherSide = false;
            }
        }

        private bool DoesThisSideQualifyForLowSensitivity()
        {
            // A disabled preset or frequency translation switched on always rules out Low, even
            // for music.
            if (_feedbackCancellationFeaturePreset.PresetIsDisabled || _frequencyTranslationFeaturePreset?.IsFrequencyTranslationEnabled?.Position == true)
            {
                return false;
            }

            // Music means one of the five music environments or dedicated music switched on.
            var isMusic = _environment?.IsAnyOf(EnvironmentName.Music, EnvironmentName.MusicJazz, EnvironmentName.MusicRock, EnvironmentName.MusicClassical, EnvironmentName.MusicCountry) == true
                          || _mecoFeaturePreset?.GetIsDedicatedMusicEnabled() == true;

            // Outside music, Low needs the capability and an explicit false from the service; a
            // null service gives null, not false, so High stays.
            return isMusic || (_canSetLowSensitivityForNonMusic && _potentialFeedbackService?.DoesFeedbackPotentialExistForPreset(_feedbackCancellationFeaturePreset.PresetIndex) == false);
        }
    }
}
