/*
 * Copies indicator settings that deserialization restored into private per-preset indicators onto
 * the public indicators. For each preset in the private memory-change map, the target is the
 * Telephone indicator when the preset's environment is a telephone type and that indicator exists,
 * otherwise the MemoryChange indicator if present. Volume control indicators are then paired with
 * their private counterparts from the hidden provider. Five adjustments per indicator go through
 * UpdatePostition, which writes the public value back into the private adjustment when the public
 * one refuses it, so both sides end with the same position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdatePublicIndicatorsOnDeserializationRule
    {
        #region Private Fields

        private readonly IIndicatorsFeature _indicatorsFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;
        /// <summary>
        /// Keyed by preset index; each value holds that preset's deserialized indicator settings.
        /// </summary>
        private readonly IReadOnlyDictionary<int, IIndicator> _privateMemoryChangeIndicators;
        private readonly IHiddenVCIndicatorProvider _hiddenVCIndicatorProvider;

        #endregion Private Fields

        #region Constructors

        public UpdatePublicIndicatorsOnDeserializationRule
        (
            IIndicatorsFeature indicatorsFeature,
            IEnvironmentsFeature environmentsFeature,
            IReadOnlyDictionary<int, IIndicator> privateMemoryChangeIndicators,
            IHiddenVCIndicatorProvider hiddenVCIndicatorProvider
        )
        {
            indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
            environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            privateMemoryChangeIndicators.ThrowIfNull(nameof(privateMemoryChangeIndicators));
            hiddenVCIndicatorProvider.ThrowIfNull(nameof(hiddenVCIndicatorProvider));

            _indicatorsFeature = indicatorsFeature;
            _environmentsFeature = environmentsFeature;
            _privateMemoryChangeIndicators = privateMemoryChangeIndicators;
            _hiddenVCIndicatorProvider = hiddenVCIndicatorProvider;
        }

        #endregion Constructors

        #region Public Methods

        public void UpdateIndicatorsAfterDeserialization()
        {
            // Several presets can target the same public indicator, so each overwrites the one
            // before and the last preset enumerated decides the final values.
            foreach (KeyValuePair<int, IIndicator> kvp in _privateMemoryChangeIndicators)
            {
                int presetIndex = kvp.Key;
                IIndicator privateIndicator = kvp.Value;
                IIndicator publicIndicator = null;
                if (_environmentsFeature.FeaturePresets[presetIndex].Environment.Position.EnvironmentType == EnvironmentType.Telephone &&
                    _indicatorsFeature.Indicators.ContainsKey(IndicatorEvent.Telephone))
                {
                    publicIndicator = _indicatorsFeature.Indicators[IndicatorEvent.Telephone];
                }
                else
                {
                    // TryGetValue leaves publicIndicator null when there is no MemoryChange
                    // indicator, and the preset is then skipped.
                    _indicatorsFeature.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out publicIndicator);
                }

                if (publicIndicator != null)
                {
                    UpdatePublicIndicator(publicIndicator, privateIndicator);
                }
            }

            // The above deserialization of memory indicators does not include volume control indicators
            foreach (IIndicator publicVcIndicator in _indicatorsFeature.Indicators.Values.Where(x => x.IndicatorType.IsVolumeControlIndicator))
            {
                // Each public volume control indicator gets its private counterpart from the
                // hidden provider, rather than from the per-preset map.
                UpdatePublicIndicator(publicVcIndicator, _hiddenVCIndicatorProvider.GetPrivateVCIndicator(publicVcIndicator));
            }
        }

        #endregion Public Methods

        #region Private Static Methods

        private static void UpdatePublicIndicator(IIndicator publicIndicator, IIndicator privateIndicator)
        {
            UpdatePostition(publicIndicator.Enabled, privateIndicator.Enabled);
            UpdatePostition(publicIndicator.Frequency, privateIndicator.Frequency);
            // The style is not copied as is; a public style with the same category is chosen from
            // the public map.
            UpdatePostition(publicIndicator.IndicatorStyle, privateIndicator.IndicatorStyle, () => GetPublicIndicatorStyle(publicIndicator.IndicatorStyle, privateIndicator.IndicatorStyle.Position));
            UpdatePostition(publicIndicator.Level, privateIndicator.Level);
            UpdatePostition(publicIndicator.PreCueEnabled, privateIndicator.PreCueEnabled);
        }

        /// <summary>
        /// Does nothing when either side lacks the adjustment.
        /// </summary>
        private static void UpdatePostition<T>(IAdjustment<T> publicAdjustment, IAdjustment<T> privateAdjustment, Func<T> overrideFunc = null)
        {
            if (publicAdjustment == null || privateAdjustment == null)
            {
                return;
            }

            T deserializedValue = overrideFunc != null ? overrideFunc() : privateAdjustment.Position;

            if (!publicAdjustment.TrySetPosition(deserializedValue))
            {
                // When the public adjustment rejects the value, the private one takes the public
                // position, so the two do not stay different.
                privateAdjustment.Position = publicAdjustment.Position;
            }
        }

        private static IndicatorStyle GetPublicIndicatorStyle(IAdjustment<IndicatorStyle> publicAdjustment, IndicatorStyle deserializedStyle)
        {
            // Picks the first public style in map order whose category equals that of the
            // deserialized style.
            IndicatorStyle publicStyle = publicAdjustment.PositionMap.OrderedPositions.FirstOrDefault(x => x.Category == deserializedStyle.Category);

            // Need a fallback style to set FFC = V (no non-Emergency ffc = V styles)
            if (publicStyle == null)
            {
                // Otherwise takes the first enabled map entry in order; First throws
                // InvalidOperationException if no entry is enabled.
                publicStyle = publicAdjustment.PositionMap.ToOrderedEnumerable().First(x => x.Value.Enabled).Key;
            }

            return publicStyle;
        }

        #endregion Private Static Methods
    }
}
