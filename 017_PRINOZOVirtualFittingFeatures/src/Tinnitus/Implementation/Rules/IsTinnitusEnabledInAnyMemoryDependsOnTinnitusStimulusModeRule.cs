/*
 * Recomputes a shared boolean parameter that is true when at least one preset (memory) has its
 * stimulus enabled. Although it is a dependency rule for stimulus-mode adjustments, Apply ignores
 * all three of its arguments. It reads every preset from the feature instead, so each call
 * performs a full recount rather than reacting only to the adjustment that changed.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class IsTinnitusEnabledInAnyMemoryDependsOnTinnitusStimulusModeRule : 
        IAdjustmentPositionDependencyRule<TinnitusStimulusMode, TinnitusStimulusMode>
    {
        private IParameterValueProvider<bool> _parameterValueProvider;
        private ITinnitusFeature _tinnitusFeature;

        public IsTinnitusEnabledInAnyMemoryDependsOnTinnitusStimulusModeRule
            (IParameterValueProvider<bool> parameterValueProvider, ITinnitusFeature tinnitusFeature)
        {
            _parameterValueProvider = parameterValueProvider.ThrowIfNull(nameof(parameterValueProvider));
            _tinnitusFeature = tinnitusFeature.ThrowIfNull(nameof(tinnitusFeature));
        }

        public void Apply(IReadOnlyAdjustment<TinnitusStimulusMode> changingAdjustment, PositionChangedEventArgs<TinnitusStimulusMode> positionChangeInfo, IAdjustment<TinnitusStimulusMode> affectedAdjustment)
        {
            // Evaluates every preset up front into an array. An empty preset list makes Any return
            // false.
            var tinnitusEnabledInMemories = _tinnitusFeature.FeaturePresets.AsReadOnlyList()
                .SelectToArray(a => a.IsStimulusEnabled());
            _parameterValueProvider.ParameterValue = tinnitusEnabledInMemories.Any(a => a);
        }
    }
}
