/*
 * Holds the per-preset IsPresetLinked boolean and wires its rules once its dependencies are in
 * place. OnDependenciesResolved creates one PresetLinkingDependsOnEnvironmentRule and attaches it
 * twice: directly to the preset's environment, and inside a OneWayPresetLinkingRule driven by the
 * feature-wide one-way linking flag. The binaural callback then hands the other side's environment
 * to that shared rule, and OnBinauralDisconnectReferences removes it again. The monaural callback
 * must run first, since the rule does not exist before it.
 */
namespace PRINOZO.VirtualFitting.Features.PresetLinking.Implementation
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::PRINOZO.VirtualFitting.ComponentFramework;
    using global::PRINOZO.VirtualFitting.ComponentFramework.Data;
    using global::PRINOZO.VirtualFitting.Features.Framework;
    using global::PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using global::PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using global::PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using global::PRINOZO.VirtualFitting.Features.PresetLinking.Implementation.Rules;
    using global::PRINOZO.VirtualFitting.Features.Environments;
    using global::PRINOZO.VirtualFitting.Features.Meco;
    using global::PRINOZO.VirtualFitting.Binaural.Framework;
    using global::PRINOZO.Common.ComponentFramework;
    using global::PRINOZO.Common.Logging;
    using global::System.Linq.Expressions;
    using global::PRINOZO.Common.Extensions.System;
    
    /// <summary>
    /// PresetLinkingFeaturePreset implementation.
    /// </summary>
    public class PresetLinkingFeaturePreset : IPresetLinkingFeaturePreset, IDependencyResolutionListener, IBinauralDependencyResolutionListener
    {
        #region Needs
        /// <summary>
        /// The injected fields are dereferenced without null checks in the resolution callbacks, so
        /// they must be set before those callbacks run; the binaural one is read only in the
        /// binaural callback.
        /// </summary>
        [NeedsDependency]
        private readonly IPresetLinkingFeature _presetLinkingFeature;
    
        [NeedsDependency]
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;
    
        [NeedsDependency]
        private readonly IMecoFeaturePreset _mecoFeaturePreset;
        
        [NeedsBinauralDependency]
        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentsFeaturePreset;
        
        #endregion
    
        /// <summary>
        /// Null until OnDependenciesResolved; both binaural callbacks call into it directly and
        /// would throw if invoked earlier.
        /// </summary>
        private PresetLinkingDependsOnEnvironmentRule _presetLinkingDependsOnEnvironmentRule;
        private readonly bool _isCustomPreset;
        private readonly bool _isAutoStreamingPreset;
        /// <summary>
        /// No ordered adjustments are exposed; IsPresetLinked is reached through its own property.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; } = new IIndexedAdjustment[]{};
    
        public PresetLinkingFeaturePreset(int presetIndex, IAdjustmentFactory adjustmentFactory, Logger logger, bool isAutoStreamingPreset = false, bool isCustomPreset = false)
        {
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
    
            var categorizedLogger = logger.BindCategory("PresetLinkingFeaturePreset");
    
            _isAutoStreamingPreset = isAutoStreamingPreset;
            _isCustomPreset = isCustomPreset;
            PresetIndex = presetIndex;
            // Both positions carry empty item lists, and the adjustment below is given no
            // parameter value providers.
            var positionMap = new PositionMap<bool>(new Dictionary<bool, IPositionItem>
            {
                {false, new PositionItem(Enumerable.Empty<object>())},
                {true, new PositionItem(Enumerable.Empty<object>())}
            });
    
            IsPresetLinked = adjustmentFactory.CreateAdjustment<bool>(Enumerable.Empty<IParameterValueProvider>(), positionMap, nameof(IPresetLinkingFeaturePreset), nameof(IsPresetLinked), PresetIndex, categorizedLogger);
        }
    
        public int PresetIndex { get; }
    
        public IAdjustment<bool> IsPresetLinked { get; }
    
        public void OnDependenciesResolved()
        {
            // The lambda defers the dedicated-music lookup until the rule runs, so each Apply sees
            // the current Meco preset state rather than its value at wiring time.
            _presetLinkingDependsOnEnvironmentRule = new PresetLinkingDependsOnEnvironmentRule(_presetLinkingFeature.IsOneWayPresetLinkingActive, () => _mecoFeaturePreset.GetIsDedicatedMusicEnabled(), _isAutoStreamingPreset, _isCustomPreset);
                
            IsPresetLinked.DependsOn(_environmentsFeaturePreset.Environment, _presetLinkingDependsOnEnvironmentRule);
            // The one-way rule reuses the same environment rule instance, so other-side data set
            // later through SetOtherSide also applies to re-evaluations triggered by the one-way
            // flag.
            var oneWayPresetLinking = new OneWayPresetLinkingRule(_environmentsFeaturePreset.Environment, _presetLinkingDependsOnEnvironmentRule);
            IsPresetLinked.DependsOn(_presetLinkingFeature.IsOneWayPresetLinkingActive, oneWayPresetLinking);
        }
        
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // SetOtherSide also re-applies the rule at once, so IsPresetLinked is recomputed
            // against the other side's environment as soon as the link exists.
            _presetLinkingDependsOnEnvironmentRule.SetOtherSide(_otherSideEnvironmentsFeaturePreset.Environment, _environmentsFeaturePreset.Environment, IsPresetLinked);
        }
        
        public void OnBinauralDisconnectReferences()
        {
            // From here on, environment checks treat the other side as absent until the next
            // binaural resolution.
            _presetLinkingDependsOnEnvironmentRule.ClearOtherSide();
        }
    }
}
