/*
 * Recomputes the Enabled flag of every entry in one preset's environment position map from linking
 * state, the other presets' environments, the preset index, the CROS device type and the patient's
 * age group. Apply first requires that the target is on Normal or some other preset is, and throws
 * otherwise. It then walks the map in order and lets the first matching case decide each position:
 * linking lock-out, automatic environments, FM and inductive coupler, first-preset limits,
 * Tinnitus, else enabled. The selected position itself is never changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules
{
    public class MaintainValidEnvironmentsPositionMapRule : IAdjustmentPositionDependencyRule<EnvironmentName, EnvironmentName>
    {
        private readonly int _presetIndex;
        private readonly IReadOnlyList<IReadOnlyAdjustment<EnvironmentName>> _remainingEnvironmentAdjustments;

        private readonly IPresetLinkingFeature _presetLinkingFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly CrosDeviceType _crosDeviceType;

        public MaintainValidEnvironmentsPositionMapRule(int presetIndex, IEnumerable<IReadOnlyAdjustment<EnvironmentName>> remainingEnvironmentAdjustments,
            IPresetLinkingFeature presetLinkingFeature, IEnvironmentsFeature environmentsFeature,
            IPatientInformationFeature patientInformationFeature, CrosDeviceType crosDeviceType)
        {
            // Negative indexes are rejected; a null remaining list becomes empty, so
            // atLeastOneNormalMemoryExists is false and any non-Normal target throws in Apply.
            _presetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            _remainingEnvironmentAdjustments = remainingEnvironmentAdjustments?.AsReadOnlyList() ?? new IReadOnlyAdjustment<EnvironmentName>[0];
            _presetLinkingFeature = presetLinkingFeature;
            _environmentsFeature = environmentsFeature;
            _patientInformationFeature = patientInformationFeature;
            _crosDeviceType = crosDeviceType;
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<EnvironmentName> affectedAdjustment)
        {
            // Only the affected adjustment is used; the changing adjustment and the change
            // arguments are not read.
            Apply(affectedAdjustment);
        }

        internal void Apply(IAdjustment<EnvironmentName> targetAdjustment)
        {
            targetAdjustment.ThrowIfNull(nameof(targetAdjustment));

            // Index 0 is the first preset; e.g. preset 0 with another preset on Normal gives true
            // && !true = false, so automatic environments stay disabled there.
            bool isPresetMemory1 = _presetIndex == 0;
            bool atLeastOneNormalMemoryExists = _remainingEnvironmentAdjustments.Any(a => a.Position == EnvironmentName.Normal);

            // E.g. a target on Telecoil while no other preset is on Normal throws before any flag
            // is touched, leaving the map as it was.
            if (targetAdjustment.Position != EnvironmentName.Normal && !atLeastOneNormalMemoryExists)
            {
                throw new InvalidOperationException("Must have at least one Normal memory");
            }

            // A null linking feature makes this false, but atLeastTwoPresetsAreLinked is then
            // false as well, so the linking branch is never entered.
            bool isTwoWayLinkedPresetLinkingEnabled = _presetLinkingFeature?.IsOneWayPresetLinkingActive.Position == false;
            bool isCurrentMemoryPartOfPresetLinking = _presetLinkingFeature?.GetLinkedPresetIndexes()?.Contains(_presetIndex) == true;
            // Short-circuiting keeps HasAtLeastTwoLinkedPresets from being read when the feature
            // is null or this preset is not linked.
            bool atLeastTwoPresetsAreLinked = isCurrentMemoryPartOfPresetLinking && _presetLinkingFeature.HasAtLeastTwoLinkedPresets;
            bool isZenrovioNormalMemory = _presetIndex == _environmentsFeature.GetStarNormalPresetIndex();

            // The current position skips the linking branch and falls through to the later checks,
            // so it can still be disabled, for instance Tinnitus for a non-adult patient.
            foreach (var kvp in targetAdjustment.PositionMap.ToOrderedEnumerable())
            {
                var pos = kvp.Key;
                var item = kvp.Value;

                // All Memories - Disable all but the current environment when at least two presets are linked
                if (pos != targetAdjustment.Position && atLeastTwoPresetsAreLinked)
                {
                    if (isTwoWayLinkedPresetLinkingEnabled)
                    {
                        // Two way linking active, none of the linked memories have access to any environments
                        item.Enabled = false;
                    }
                    else
                    {
                        // One way linking active - the Star Normal memory has no access to other environments
                        item.Enabled = !isZenrovioNormalMemory;
                    }
                    continue;
                }

                // Change the "enabledness" of all the remaining positions
                if (pos.IsAutomaticEnvironment)
                {
                    // Auto environment available only if another memory is Normal and this is not the first memory
                    item.Enabled = atLeastOneNormalMemoryExists && !isPresetMemory1;
                    continue;
                }

                // This check precedes the first-preset one, so FM and IC in preset 0 depend only
                // on the CROS type.
                if (pos.EnvironmentType == EnvironmentType.FrequencyModulated || pos.EnvironmentType == EnvironmentType.InductiveCoupler)
                {
                    // FM and IC not available when part of a CROS system
                    item.Enabled = !_crosDeviceType.IsPartOfCrosSystem();
                    continue;
                }

                if (isPresetMemory1 && pos.IsAnyOf(EnvironmentName.Disabled, EnvironmentName.Telecoil, EnvironmentName.TelecoilLoop))
                {
                    item.Enabled = false;
                    continue;
                }

                // A null patient information feature yields a null age group, which is not Adult,
                // so Tinnitus is disabled.
                if (pos == EnvironmentName.Tinnitus && (_patientInformationFeature?.PatientAgeGroup != PatientAgeGroup.Adult))
                {
                    item.Enabled = false;
                    continue;
                }

                item.Enabled = true;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            var other = (MaintainValidEnvironmentsPositionMapRule)obj;

            // Remaining adjustments are compared element by element in order and the linking
            // feature must be the same instance; the environments feature, patient information and
            // CROS type are not compared.
            return _presetIndex == other._presetIndex &&
                   _remainingEnvironmentAdjustments.SequenceEqual(other._remainingEnvironmentAdjustments) &&
                   ReferenceEquals(_presetLinkingFeature, other._presetLinkingFeature);
        }

        /// <summary>
        /// The hash mixes the preset index, the linking feature and each remaining adjustment in
        /// order, the same fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = _presetIndex;
            if (_presetLinkingFeature != null) hashCode = (hashCode & 397) ^ _presetLinkingFeature.GetHashCode();
            foreach (var adjustment in _remainingEnvironmentAdjustments)
            {
                hashCode = (hashCode * 397) ^ adjustment.GetHashCode();
            }

            return hashCode;
        }
    }
}
