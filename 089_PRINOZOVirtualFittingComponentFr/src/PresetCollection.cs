using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Read-only set of presets keyed by preset index; the constructor rejects any duplicate index.
    /// </summary>
    public class PresetCollection<TPreset> : IPresetCollection<TPreset> where TPreset : IHasPresetIndex
    {
        private readonly IReadOnlyCollection<TPreset> _presets;

        public PresetCollection(IEnumerable<TPreset> presets)
        {
            // A null sequence becomes an empty collection, so Count is 0 and PresetIndexes is
            // empty rather than throwing.
            _presets = presets?.AsReadOnlyCollection() ?? new TPreset[0];
            // Index list is taken once here in preset order; it keeps the same order as
            // enumeration.
            PresetIndexes = _presets.Select(Preset => Preset.PresetIndex).AsReadOnlyCollection();
            // Duplicate indexes would make the indexer ambiguous, since it returns only the first
            // match.
            if (PresetIndexes.Distinct().Count() != PresetIndexes.Count())
                throw new ArgumentException(@"Preset Indexes have to be unique.", nameof(presets));
        }

        #region Implementation of IEnumerable

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.</returns>
        public IEnumerator<TPreset> GetEnumerator()
        {
            return _presets.GetEnumerator();
        }

        /// <summary>Returns an enumerator that iterates through a collection.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_presets).GetEnumerator();
        }

        #endregion

        #region Implementation of IReadOnlyCollection<out TPreset>

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        /// <returns>
        /// The number of elements in the collection. 
        /// </returns>
        public int Count => _presets.Count;

        #endregion

        #region Implementation of IPresetCollection<out TPreset>

        /// <summary>
        /// Gets the preset indexes of the presets in this collection.
        /// </summary>
        /// <value>The preset indexes.</value>
        public IReadOnlyCollection<int> PresetIndexes { get; }

        /// <summary>
        /// Gets the preset with the given preset index.
        /// </summary>
        /// <param name="presetIndex">The preset index.</param>
        /// <returns>The preset.</returns>
        public TPreset this[int presetIndex]
        {
            get
            {
                // Linear search over the presets, so each lookup costs time proportional to Count.
                var preset = this.FirstOrDefault(p => p.PresetIndex == presetIndex);
                // A missing index yields default(TPreset); for reference types that is null and
                // turns into an out-of-range error.
                if (preset == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(presetIndex), presetIndex,
                        @"A preset with this preset index does not exist.");
                }
                return preset;
            }
        }

        #endregion
    }
}
