/*
 * Copies the setting just changed on one indicator onto the per-preset indicators of every preset
 * whose environment has the configured type. The constructor takes the changing indicator, a
 * dictionary of child indicators keyed by preset index, the environments feature and the
 * environment type to match. Apply walks the feature's presets, looks up each matching preset's
 * child indicator, and finds which of the changing indicator's adjustments is the changed one. It
 * then copies that adjustment's Position to the child.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;

#endregion

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdateHiddenMemoryChangeIndicatorsRule
    {
        // Fields
        #region Private Fields

        private IIndicator _changingIndicator;
        /// <summary>
        /// One child indicator per preset, keyed by the preset's PresetIndex.
        /// </summary>
        private IReadOnlyDictionary<int, IIndicator> _memoryChangeIndicators;
        private IEnvironmentsFeature _environmentsFeature;
        private EnvironmentType _environmentType;
        #endregion

        // Constructors
        #region Public Constructors

        public UpdateHiddenMemoryChangeIndicatorsRule(IIndicator changingIndicator, IReadOnlyDictionary<int, IIndicator> memoryChangeIndicators, IEnvironmentsFeature environmentsFeature, EnvironmentType environmentType)
        {
            // The environment type is a value that is stored without a check, so only the three
            // references are guarded.
            changingIndicator.ThrowIfNull("changingIndicator");
            memoryChangeIndicators.ThrowIfNull("memoryChangeIndicators");
            environmentsFeature.ThrowIfNull("environmentsFeature");

            _changingIndicator = changingIndicator;
            _memoryChangeIndicators = memoryChangeIndicators;
            _environmentsFeature = environmentsFeature;
            _environmentType = environmentType;
        }
        #endregion

        // Methods
        #region Public Methods

        public void Apply(object changingAdjustment, bool isDeserializing)
        {
            // During deserialization nothing is copied, so child values being restored are left as
            // they are.
            if (isDeserializing)
                return;

            foreach (IEnvironmentsFeaturePreset preset in _environmentsFeature.FeaturePresets)
            {
                // Presets of another environment type are skipped, and so are presets whose index
                // is not below the dictionary's count.
                if (preset.Environment.Position.EnvironmentType != _environmentType || preset.PresetIndex >= _memoryChangeIndicators.Count)
                    continue;

                IIndicator childIndicator = _memoryChangeIndicators[preset.PresetIndex];

                // Only one adjustment is copied per preset: the first, in the order Enabled,
                // Frequency, IndicatorStyle, Level, PreCueEnabled, whose child counterpart is
                // non-null and whose changing counterpart is the very object passed as
                // changingAdjustment. Since changingAdjustment is typed object, these == tests
                // compare references.
                if (childIndicator.Enabled != null && _changingIndicator.Enabled == changingAdjustment)
                    childIndicator.Enabled.Position = _changingIndicator.Enabled.Position;

                else if (childIndicator.Frequency != null && _changingIndicator.Frequency == changingAdjustment)
                    childIndicator.Frequency.Position = _changingIndicator.Frequency.Position;

                else if (childIndicator.IndicatorStyle != null && _changingIndicator.IndicatorStyle == changingAdjustment)
                    childIndicator.IndicatorStyle.Position = _changingIndicator.IndicatorStyle.Position;

                else if (childIndicator.Level != null && _changingIndicator.Level == changingAdjustment)
                    childIndicator.Level.Position = _changingIndicator.Level.Position;

                else if (childIndicator.PreCueEnabled != null && _changingIndicator.PreCueEnabled == changingAdjustment)
                    childIndicator.PreCueEnabled.Position = _changingIndicator.PreCueEnabled.Position;
            }
        }
        #endregion
    }
}
