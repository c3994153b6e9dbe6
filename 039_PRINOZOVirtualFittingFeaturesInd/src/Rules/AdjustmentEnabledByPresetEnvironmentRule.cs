/*
 * Decides whether an indicator adjustment is enabled, based on the environments of all feature
 * presets; it is attached as a dependency rule to each preset's environment adjustment.
 */
using System.Linq;

using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class AdjustmentEnabledByPresetEnvironmentRule<T> : IAdjustmentPositionDependencyRule<EnvironmentName, T>
    {
        private readonly EnvironmentType _environmentType;
        private readonly IEnvironmentsFeature _environmentsFeature;

        public AdjustmentEnabledByPresetEnvironmentRule(
            EnvironmentType environmentType,
            IEnvironmentsFeature environmentsFeature)
        {
            environmentsFeature.ThrowIfNull("environmentsFeature");

            _environmentType = environmentType;
            _environmentsFeature = environmentsFeature;
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<T> affectedAdjustment)
        {
            // The result is recomputed from every preset and the change arguments are ignored. For
            // example, with presets of type Default, Personal and Phone and a Phone rule, two
            // non-default presets exceed one and one is Phone, so the adjustment is enabled; with
            // only Default and Phone, the count is one, so it is disabled.
            affectedAdjustment.Enabled = _environmentsFeature.FeaturePresets.Count(x => x.Environment.Position.EnvironmentType != EnvironmentType.Default) > 1
                                         && _environmentsFeature.FeaturePresets.Any(x => x.Environment.Position.EnvironmentType == _environmentType);
        }
    }
}
