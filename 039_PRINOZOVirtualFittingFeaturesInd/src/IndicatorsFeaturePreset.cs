/*
 * Holds one preset's indicator map and picks its default spoken indicator phrase. The constructor
 * stores the index, map, flag and configuration. The environments preset and speech data provider
 * are dependency fields filled outside the constructor, so GetDefaultIndicatorPhrase needs them
 * set first. A phrase chosen from the current environment position can be swapped for a
 * memory-change phrase under hearing protection.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    public class IndicatorsFeaturePreset : IIndicatorsFeaturePreset, IHasAdjustmentAffectedByEnvironment
    {
        [NeedsDependency]
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;

        [NeedsDependency]
        private readonly IIndicatorSpeechLanguageDataProvider _voiceLanguageDataProvider;

        private readonly bool _isPiccolo;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        public int PresetIndex { get; }

        [SubMembersNeedDependencies]
        public IReadOnlyDictionary<IndicatorEvent, IIndicator> Indicators { get; }

        /// <summary>
        /// Nothing in the shown code adds to this list, so the preset exposes no ordered
        /// adjustments.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; } = new List<IIndexedAdjustment>();

        public IndicatorsFeaturePreset(int presetIndex,
            IReadOnlyDictionary<IndicatorEvent, IIndicator> indicators,
            bool isPiccolo,
            IHearingAidConfiguration hearingAidConfiguration)
        {
            PresetIndex = presetIndex;
            _isPiccolo = isPiccolo;
            Indicators = indicators.ThrowIfNull("indicators");

            this._hearingAidConfiguration = hearingAidConfiguration;
        }

        public IndicatorPhrase GetDefaultIndicatorPhrase()
        {
            // The lookup depends on the current environment position, the Piccolo flag and this
            // preset's index.
            var result = _voiceLanguageDataProvider.GetDefaultPhraseForEnvironment(_environmentsFeaturePreset.Environment.Position, _isPiccolo, PresetIndex);

            if (_hearingAidConfiguration.IsHearingProtection)
            {
                var memoryIndicator = Indicators[IndicatorEvent.MemoryChange].IndicatorPhrase;

                // The environment phrase is kept only if the memory-change indicator can take it;
                // otherwise its first ordered position is used instead.
                if (!memoryIndicator.PositionMap.ContainsPosition(result))
                {
                    return memoryIndicator.PositionMap.OrderedPositions[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Both environment hooks are empty, so environment changes alter nothing in this preset.
        /// </summary>
        public void ApplyInitialEnvironmentAdjustmentChange(bool isEnvironmentChangeToDedicatedMusic, bool useTargetOffsetsOnly)
        {
        }

        public void ApplyFinalEnvironmentAdjustmentChange(PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs, bool useTargetOffsetsOnly)
        {
        }
    }
}
