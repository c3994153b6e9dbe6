/*
 * Writes tinnitus stimulus levels per band to one parameter through the digital parameter access.
 * Each public method first builds target levels for chosen bands: explicit values, muted values, a
 * feature preset's stored shaping, or the custom stimulus minimum masking or detection levels. It
 * then merges them into the full array it has just read and writes the whole array back. All
 * writes go through one private method. That method silently skips any array that does not have 16
 * entries or that holds a level outside -127 to 0.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.Fitting.Services.Tinnitus
{
    public class TinnitusRamUpdateService : ITinnitusRamUpdateService
    {
        /// <summary>
        /// Every read and write targets this parameter. The factory picks it per platform, and it
        /// stays fixed for the service's lifetime.
        /// </summary>
        private readonly ParameterIdentifier _ramTinnitusTherapySubBandShapingIdentifier;

        /// <summary>
        /// The constructor does not assign this field or the one below, so both must be supplied
        /// before any method that reads, writes or looks up presets is called.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;

        /// <summary>
        /// Used both as the value that mutes a band and as the lowest level IsValid accepts.
        /// </summary>
        private const int MutedValue = -127;

        public TinnitusRamUpdateService(ParameterIdentifier ramTinnitusTherapySubBandShapingParameter)
        {
            _ramTinnitusTherapySubBandShapingIdentifier = ramTinnitusTherapySubBandShapingParameter;
        }

        /// <summary>
        /// Bands missing from the dictionary keep their current values; for example, {3: -40}
        /// changes only index 3 of the 16 written.
        /// </summary>
        public async Task SetTinnitusStimulusLevelsAsync(IDictionary<int, int> bandsAndLevels)
        {
            var updatedValues = await GetUpdatedParameterValuesAsync(bandsAndLevels).ConfigureAwait(false);
            await SetTinnitusStimulusLevelsAsync(updatedValues.AsReadOnlyList()).ConfigureAwait(false);
        }

        public async Task MuteTinnitusStimulusBandsAsync(IEnumerable<int> indices)
        {
            // Null or empty input returns without reading the parameter.
            if (indices == null || !indices.Any())
            {
                return;
            }

            var currentValues = await _digitalParameterAccess.ReadValueAsync<IList<double>>(_ramTinnitusTherapySubBandShapingIdentifier).ConfigureAwait(false);
            // When every requested band is already at the muted value, the read-only path ends
            // here and no write is issued.
            if (indices.All(i => currentValues[i] == MutedValue)) return; // Nothing to do!

            var updatedValues = new int[currentValues.Count];
            for (var i = 0; i < currentValues.Count; i++)
            {
                // Bands not listed keep their current value, rounded to int.
                updatedValues[i] = (indices.Contains(i)) ? MutedValue : Convert.ToInt32(currentValues[i]);
            }

            await SetTinnitusStimulusLevelsAsync(updatedValues).ConfigureAwait(false);
        }

        public async Task SetTinnitusStimulusToAdjustmentLevelsAsync(int preset, IEnumerable<int> indices)
        {
            if (indices == null || !indices.Any())
            {
                return;
            }

            // Each requested band takes the level stored at the same index in the preset's
            // sub-band shaping.
            var stimulusLevels = GetDigitalStimulusLevels(preset);
            var updatedValues = new Dictionary<int, int>();
            foreach (var index in indices)
            {
                updatedValues[index] = stimulusLevels[index];
            }

            var levels = await GetUpdatedParameterValuesAsync(updatedValues).ConfigureAwait(false);

            await SetTinnitusStimulusLevelsAsync(levels.AsReadOnlyList()).ConfigureAwait(false);
        }
        
        private IReadOnlyList<int> GetDigitalStimulusLevels(int presetIndex)
        {
            // The explicit cast throws InvalidCastException if the preset at this index does not
            // implement IModelInputTinnitusPresetStimulus.
            var preset = _tinnitusFeature.FeaturePresets[presetIndex];
            return ((IModelInputTinnitusPresetStimulus)preset).TinnitusTherapySubBandShaping.AsReadOnlyList();
        }

        public async Task SetTinnitusStimulusToMinimumMaskingLevelsAsync(IEnumerable<int> indices)
        {
            if (indices == null || !indices.Any())
            {
                return;
            }

            var minMaskingLevels = new Dictionary<int, int>();
            foreach (var index in indices)
            {
                // A band marked as not testable gets 0, the highest level IsValid still accepts.
                minMaskingLevels[index] = _tinnitusFeature.CustomStimulusSubFeature.CouldNotTestMinimumMaskingLevels[index]
                    ? 0 // If it could not be tested apply a 0dBHL stim
                    : _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels[index];
            }

            var updatedLevels = await GetUpdatedParameterValuesAsync(minMaskingLevels).ConfigureAwait(false);
            await SetTinnitusStimulusLevelsAsync(updatedLevels.AsReadOnlyList()).ConfigureAwait(false);
        }

        public async Task SetTinnitusStimulusToMinimumDetectionLevelsAsync(IEnumerable<int> indices)
        {
            if (indices == null || !indices.Any())
            {
                return;
            }

            var minDetectionLevels = new Dictionary<int, int>();
            foreach (var index in indices)
            {
                minDetectionLevels[index] = _tinnitusFeature.CustomStimulusSubFeature.MinimumDetectionLevels[index];
            }

            var updatedLevels = await GetUpdatedParameterValuesAsync(minDetectionLevels).ConfigureAwait(false);
            await SetTinnitusStimulusLevelsAsync(updatedLevels.AsReadOnlyList()).ConfigureAwait(false);
        }


        /// <summary>
        /// The result always has the same length as the array just read, and dictionary keys
        /// outside that index range are ignored.
        /// </summary>
        private async Task<int[]> GetUpdatedParameterValuesAsync(IDictionary<int, int> updatedBandIndiciesAndValues)
        {
            // Read in the current values so that we are updating the entire array
            var currentValues = await _digitalParameterAccess.ReadValueAsync<IList<double>>(_ramTinnitusTherapySubBandShapingIdentifier).ConfigureAwait(false);

            var valuesAsInt = new int[currentValues.Count];
            for (var i = 0; i < currentValues.Count; i++)
            {
                // Convert.ToInt32 rounds a double to the nearest integer with halves going to
                // even, so -40.5 becomes -40.
                valuesAsInt[i] = (updatedBandIndiciesAndValues.ContainsKey(i)) ? updatedBandIndiciesAndValues[i] : Convert.ToInt32(currentValues[i]);
            }

            return valuesAsInt;
        }

        private Task SetTinnitusStimulusLevelsAsync(IReadOnlyList<int> levels)
        {
            // Invalid levels return an already completed task, so callers get no error and nothing
            // is written.
            return IsValid(levels) ? _digitalParameterAccess.WriteValueAsync(_ramTinnitusTherapySubBandShapingIdentifier, levels) : Task.FromResult(true);
        }

        private static bool IsValid(IReadOnlyList<int> levels)
        {
            // Exactly 16 bands are required; a shorter or longer array is never written.
            if (levels.Count != 16)
            {
                return false;
            }

            // Each level must lie within -127 to 0 inclusive; for example, 1 or -128 makes the
            // whole array invalid.
            if (levels.Any(level => level > 0 || level < MutedValue))
            {
                return false;
            }

            return true;
        }
    }
}
