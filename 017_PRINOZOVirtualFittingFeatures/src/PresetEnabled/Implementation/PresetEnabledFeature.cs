/*
 * Holds the per-preset enabled adjustments through its base class, plus two optional feature-level
 * adjustments for whether preset four and the custom preset are in rotation. After local
 * dependencies resolve, preset-four rotation is made to depend on preset four's environment
 * through a stored rule object. Binaural resolution hands that rule the other side's features and
 * makes the other side's rotation adjustments mirror this side's; disconnecting undoes both. It
 * also tracks, through nestable transactions, whether a preset movement is running and whether it
 * copies from an external source.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Binaural.Framework;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation
{
    public class PresetEnabledFeature : FeatureWithPresetsBase<IPresetEnabledFeaturePreset>, IPresetEnabledFeature,
        IBinauralDependencyResolutionListener, IPresetMovementListener, IDependencyResolutionListener
    {
        /// <summary>
        /// Preset four as a zero-based preset index.
        /// </summary>
        public const int PresetFourPresetIndex = 3;
        private IDisposable _presetFourBinauralAdjustmentDependency;
        private IDisposable _customPresetBinauralAdjustmentDependency;
        /// <summary>
        /// Kept so binaural resolution can later pass the other side to it; stays null when there
        /// is no preset-four rotation adjustment.
        /// </summary>
        private IsPresetFourInRotationDependsOnPresetFourEnvironmentRule _inRotationDependsOnPresetFourEnvironmentRule;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentFeature;

        [NeedsDependency]
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        [NeedsBinauralDependency]
        private readonly IPresetEnabledFeature _otherSidePresetEnabledFeature;

        [NeedsBinauralDependency]
        private readonly IEnvironmentsFeature _otherSideEnvironmentsFeature;

        /// <summary>
        /// Each rotation adjustment stays null when its map is null, and every later use checks for
        /// that.
        /// </summary>
        public PresetEnabledFeature(IEnumerable<IPresetEnabledFeaturePreset> featurePresets,
            IPositionMap<bool> isPresetFourInRotationPositionMap, IPositionMap<bool> isCustomPresetInRotationPositionMap,
            IAdjustmentFactory adjustmentFactory, Logger logger)
        : base(featurePresets)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            var categorizedLogger = logger.BindCategory(nameof(PresetEnabledFeature));
            if (isPresetFourInRotationPositionMap != null)
            {
                IsPresetFourInRotation = adjustmentFactory.CreateAdjustment(isPresetFourInRotationPositionMap, nameof(IPresetEnabledFeaturePreset), nameof(IsPresetFourInRotation), categorizedLogger);
            }

            if (isCustomPresetInRotationPositionMap != null)
            {
                IsCustomPresetInRotation = adjustmentFactory.CreateAdjustment(isCustomPresetInRotationPositionMap, nameof(IPresetEnabledFeaturePreset), nameof(IsCustomPresetInRotation), categorizedLogger);
            }
        }

        public IAdjustment<bool> IsPresetFourInRotation { get; }

        public IAdjustment<bool> IsCustomPresetInRotation { get; }

        /// <summary>
        /// Requires the environments feature to hold a preset at index 3 whenever the rotation
        /// adjustment exists.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (IsPresetFourInRotation != null)
            {
                _inRotationDependsOnPresetFourEnvironmentRule =
                    new IsPresetFourInRotationDependsOnPresetFourEnvironmentRule(this, _mirrorChangesSuppressor);

                IsPresetFourInRotation.DependsOn(
                    _environmentFeature.FeaturePresets[PresetFourPresetIndex].Environment,
                    _inRotationDependsOnPresetFourEnvironmentRule);
            }
        }

        /// <summary>
        /// Explicit implementation, separate from the local OnDependenciesResolved above; the rule
        /// call is skipped when the rule was never created.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            _inRotationDependsOnPresetFourEnvironmentRule?.SetOtherSide(_otherSidePresetEnabledFeature,
                _otherSideEnvironmentsFeature);

            if (_otherSidePresetEnabledFeature?.IsPresetFourInRotation != null && IsPresetFourInRotation != null)
            {
                // The other side's adjustment depends on this side's, so changes made here are
                // mirrored there; the preset-four rule uses the mirror changes suppressor while
                // the custom-preset rule uses the common mirror rule.
                _presetFourBinauralAdjustmentDependency = _otherSidePresetEnabledFeature.IsPresetFourInRotation.DependsOn(
                    IsPresetFourInRotation,
                    new MirrorPositionRule<bool>(_mirrorChangesSuppressor).IgnoreWhenAffectedAdjustmentDisabled());
            }

            if (_otherSidePresetEnabledFeature?.IsCustomPresetInRotation != null && IsCustomPresetInRotation != null)
            {
                _customPresetBinauralAdjustmentDependency = _otherSidePresetEnabledFeature.IsCustomPresetInRotation.DependsOn(
                    IsCustomPresetInRotation, MirrorPositionRule<bool>.Common.IgnoreWhenAffectedAdjustmentDisabled());
            }
        }

        public void OnBinauralDisconnectReferences()
        {
            // The rule's other-side references are cleared before the links are disposed, and
            // fields are nulled so a repeated disconnect does nothing.
            _inRotationDependsOnPresetFourEnvironmentRule?.ClearOtherSide();
            _presetFourBinauralAdjustmentDependency?.Dispose();
            _presetFourBinauralAdjustmentDependency = null;

            _customPresetBinauralAdjustmentDependency?.Dispose();
            _customPresetBinauralAdjustmentDependency = null;
        }

        /// <summary>
        /// Saves the previous flags and restores them on dispose, so nested transactions unwind
        /// correctly when disposed in reverse order: with an outer external transaction and an
        /// inner non-external one, disposing the inner sets IsCopyFromExternal back to true.
        /// </summary>
        public IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            var previousIsPresetMovementInProgress = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;
            var previousIsCopyFromExternal = IsCopyFromExternal;
            IsCopyFromExternal = isExternal;

            return new DisposableTransaction(() =>
            {
                IsPresetMovementInProgress = previousIsPresetMovementInProgress;
                IsCopyFromExternal = previousIsCopyFromExternal;
            });
        }

        public bool IsPresetMovementInProgress { get; private set; }

        public bool IsCopyFromExternal { get; private set; }
    }
}
