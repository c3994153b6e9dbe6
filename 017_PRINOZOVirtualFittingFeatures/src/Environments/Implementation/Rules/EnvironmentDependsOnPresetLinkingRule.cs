/*
 * Re-evaluates which environments a preset may select when a boolean adjustment changes, first for
 * the rule's own preset and then for at most one other linked preset. For each preset,
 * ApplyInternalRule hands off to a separate auto-streaming rule if the preset is auto-streaming or
 * uses input-referred speech playback. Otherwise it builds a
 * MaintainValidEnvironmentsPositionMapRule from the other presets' environment adjustments and
 * runs it on that preset's environment.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules
{
    public class EnvironmentDependsOnPresetLinkingRule : IAdjustmentPositionDependencyRule<bool, EnvironmentName>
    {
        private readonly IPresetLinkingFeature _presetLinkingFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;

        private readonly IPresetConfiguration _presetConfiguration;
        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly CrosDeviceType _crosDeviceType;
        private readonly int _presetIndex;

        public EnvironmentDependsOnPresetLinkingRule(int presetIndex,
            IPresetLinkingFeature presetLinkingFeature,
            IEnvironmentsFeature environmentsFeature,
            IPresetConfiguration presetConfiguration,
            IPatientInformationFeature patientInformationFeature,
            CrosDeviceType crosDeviceType)
        {
            _presetIndex = presetIndex;
            _environmentsFeature = environmentsFeature;
            _presetLinkingFeature = presetLinkingFeature;
            _presetConfiguration = presetConfiguration;
            _patientInformationFeature = patientInformationFeature;
            _crosDeviceType = crosDeviceType;
        }

        /// <summary>
        /// Only the affected adjustment is null-checked; changingAdjustment and positionChangeInfo
        /// are passed on as given.
        /// </summary>
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<EnvironmentName> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            ApplyInternalRule(_presetIndex, changingAdjustment, positionChangeInfo, affectedAdjustment);

            // The own preset is excluded, so a second preset is handled only when exactly one
            // other index remains, e.g. linked {0, 2} for preset 0 gives [2]; with zero or several
            // others only the own preset is updated.
            var linkedPresetIndexes = _presetLinkingFeature.GetLinkedPresetIndexes().Where(x => x != _presetIndex).ToList();
            if (linkedPresetIndexes.Count == 1)
            {
                var linkedPresetIndex = linkedPresetIndexes.First();
                // FeaturePresets is indexed directly by preset index here, so its order must match
                // the indexes.
                var linkedPresetAdjustment = _environmentsFeature.FeaturePresets[linkedPresetIndex].Environment;
                ApplyInternalRule(linkedPresetIndex, changingAdjustment, positionChangeInfo, linkedPresetAdjustment);
            }
        }

        private void ApplyInternalRule(int presetIndex, IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo,
            IAdjustment<EnvironmentName> affectedAdjustment)
        {
            // Auto-streaming presets bypass the position-map rule, including its check that some
            // other preset is on Normal.
            if (IsAutoStreamingPreset(presetIndex))
            {
                var singleMemoryBehavior = new AutoStreamingEnvironmentDependsOnPresetLinkingRule(presetIndex, _presetLinkingFeature);
                singleMemoryBehavior.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
                return;
            }

            // Every other preset's environment, matched by its PresetIndex, counts as remaining
            // whether linked or not; the map rule uses these to see if another preset holds
            // Normal.
            var remainingEnvironmentAdjustments = _environmentsFeature.FeaturePresets.Where(p => p.PresetIndex != presetIndex).Select(x => x.Environment).AsReadOnlyList();

            var orderDependantRule = new MaintainValidEnvironmentsPositionMapRule(presetIndex, remainingEnvironmentAdjustments, _presetLinkingFeature, _environmentsFeature,
                _patientInformationFeature, _crosDeviceType);
            // Old and new positions are both the current environment because only the map's
            // enabled flags are recomputed; IsDeserializing is true only when positionChangeInfo
            // is non-null and its flag is set.
            orderDependantRule.Apply(affectedAdjustment, new PositionChangedEventArgs<EnvironmentName>(affectedAdjustment.Position, affectedAdjustment.Position, positionChangeInfo?.IsDeserializing == true), affectedAdjustment);
        }

        private bool IsAutoStreamingPreset(int presetIndex)
        {
            // A null AutoStreamingPresets list counts as none, leaving the decision to the
            // preset's IsInputReferredSpeechPlayback flag.
            return _presetConfiguration.AutoStreamingPresets?.Contains(presetIndex) == true ||
                   _presetConfiguration[presetIndex].IsInputReferredSpeechPlayback;
        }
    }
}
