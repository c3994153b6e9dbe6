/*
 * Locks or unlocks the environment position the preset could switch to, depending on whether the
 * preset is actively linked. The rule ignores the boolean value that changed and reads the linking
 * state from the feature each time it runs.
 */
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules
{
    /// <inheritdoc />
    public class AutoStreamingEnvironmentDependsOnPresetLinkingRule :
        IAdjustmentPositionDependencyRule<bool, EnvironmentName>
    {
        private readonly IPresetLinkingFeature _presetLinkingFeature;
        private readonly int _presetIndex;

        public AutoStreamingEnvironmentDependsOnPresetLinkingRule(int presetIndex, IPresetLinkingFeature presetLinkingFeature)
        {
            // Neither argument is checked here; the feature is used only when Apply runs.
            _presetLinkingFeature = presetLinkingFeature;
            _presetIndex = presetIndex;
        }

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment,
            PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<EnvironmentName> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var that = affectedAdjustment;
            // Counts as linked only when this preset is in the linked set and at least two presets
            // are linked, so a lone linked preset does not lock anything.
            var syncStatus = _presetLinkingFeature.GetLinkedPresetIndexes().Contains(_presetIndex)
                             && _presetLinkingFeature.HasAtLeastTwoLinkedPresets;
            
            (that.Position == EnvironmentName.Disabled
                ? that.PositionMap[EnvironmentName.Streaming]
                : that.PositionMap[EnvironmentName.Disabled]).Enabled = !syncStatus;
        }
    }
}
