/*
 * Wraps a sequence of feature presets as a read-only collection, lists their preset indexes and
 * looks a preset up by its PresetIndex rather than by position. A null sequence becomes an empty
 * collection.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public class FeaturePresetCollection<TFeaturePreset> : IFeaturePresetCollection<TFeaturePreset>
        where TFeaturePreset : IFeaturePreset
    {
        private readonly IReadOnlyCollection<TFeaturePreset> _featurePresets;

        public FeaturePresetCollection(IEnumerable<TFeaturePreset> featurePresets)
        {
            // Null input becomes an empty array, giving Count 0 and no preset indexes.
            _featurePresets = featurePresets?.AsReadOnlyCollection() ?? new TFeaturePreset[0];
            // Computed once at construction, in preset order. Duplicate indexes are kept.
            PresetIndexes =
                (_featurePresets.Select(featurePreset => featurePreset.PresetIndex)).AsReadOnlyCollection();
        }

        public IEnumerator<TFeaturePreset> GetEnumerator() => _featurePresets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _featurePresets.GetEnumerator();

        public int Count => _featurePresets.Count;

        public IReadOnlyCollection<int> PresetIndexes { get; }

        /// <summary>
        /// The argument is a PresetIndex value, not a position. With presets indexed 2 and 5,
        /// this[5] returns the second preset and this[0] throws.
        /// </summary>
        public TFeaturePreset this[int presetIndex]
        {
            get
            {
                // SingleOrDefault throws InvalidOperationException if two presets share the
                // requested index.
                var featurePreset = this.SingleOrDefault(p => p.PresetIndex == presetIndex);

                if (featurePreset == null)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(presetIndex),
                        presetIndex,
                        "A feature preset with this preset index does not exist."
                    );
                }

                return featurePreset;
            }
        }
    }
}
