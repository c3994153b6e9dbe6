/*
 * Builds per-channel gain reduction arrays from sixteen firmware bands, fitting them to a tier of
 * 4, 6, 8, 12 or 16 channels. Firmware values are read from the shared DigitalInstrumentValues and
 * merged by averaging neighbouring bands, with NaN results turned into 0. When _isDataSimulated is
 * set, values come instead from built-in sixteen-value tables selected by _presetIndex.
 * _numberOfChannels is fixed at construction and selects the layout in every public method. The
 * methods are virtual, so derived calculators can change individual per-tier rules.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    /// <summary>
    /// The protected fields and virtual methods let derived calculators reuse the tables and
    /// replace individual mapping rules.
    /// </summary>
    public class SixteenChannelGainReductionCalculator : IGainReductionCalculator
    {
        /// <summary>
        /// Key into the simulated tables below. Only 0 to 3 are present, so any other index throws
        /// KeyNotFoundException once a table is read.
        /// </summary>
        protected readonly int _presetIndex;
        /// <summary>
        /// Source of firmware values. A looked-up parameter is expected to hold a
        /// List&lt;double&gt; with at least sixteen entries.
        /// </summary>
        protected readonly DigitalInstrumentValues _parameterValues;
        protected readonly ParameterIdentifier? _quietGainParam;
        /// <summary>
        /// Chooses between the built-in tables and firmware values in the high-frequency adaptation
        /// and in the simulated lookup.
        /// </summary>
        protected readonly bool _isDataSimulated;
        protected readonly int _numberOfChannels;

        /// <summary>
        /// Each table maps a preset index to sixteen values, one per band, indexed the same way as
        /// the firmware list.
        /// </summary>
        protected readonly Dictionary<int, double[]> _simulatedMachineNoiseGainReductionPerPreset = new Dictionary<int, double[]>
        {
            { 0, new double[] { -4.17, -3.598, -3.612, -3.575, -3.807, -3.723, -3.524, -3.032, -3.135, -3.089, -3.181, -2.663, -2.454, -2.615, -3.264, -3.699 } },
            { 1, new double[] { -5.23, -4.557, -2.724, -2.572, -3.597, -4.041, -4.391, -2.477, -4.043, -2.583, -4.477, -3.587, -3.193, -3.546, -3.453, -2.508 } },
            { 2, new double[] { -5.859, -4.481, -4.508, -4.523, -4.56, -4.445, -3.929, -3.638, -3.974, -4.009, -4.366, -4.403, -3.882, -3.858, -3.638, -4.156 }},
            { 3, new[] { -1.378, -2.343, -1.209, -1.472, -1.282, -0.99, -0.924, -0.838, -0.769, -0.692, -0.773, -0.937, -0.755, -0.799, -1.475, -2.361 } }
        };

        /// <summary>
        /// For preset 3, this table and the three after it hold a zero-filled array, so simulated
        /// results for that preset are 0 in every channel, except for machine noise, which has
        /// listed values.
        /// </summary>
        protected readonly Dictionary<int, double[]> _simulatedWindNoiseGainReductionPerPreset = new Dictionary<int, double[]>
        {
            { 0, new [] { -4.021, -3.502, -1.952, -0.837, -0.780, -0.768, -0.735, -0.752, -0.839, -0.943, -0.970, -0.953, -0.863, -0.820, -0.947, -1.007 } },
            { 1, new[] { -0.006, -0.006, -0.006, -3.177, -3.545, -0.181, -0.007, -0.017, -0.033, -0.025, -0.021, -0.025, -0.020, -0.022, -0.037, -0.049 } },
            { 2, new [] { -5.638, -0.753, -0.507, -2.712, -2.805, -2.601, -2.056, -1.835, -1.926, -1.828, -2.295, -2.287, -2.063, -2.110, -2.648, -3.08 } },
            { 3, new double[16] }
        };

        protected readonly Dictionary<int, double[]> _simulatedSpeechInNoiseGainReductionPerPreset = new Dictionary<int, double[]>
        {
             { 0, new [] { -2.941, -2.925, -2.874, -2.895, -3.013, -3.140, -2.990, -2.893, -2.767, -2.656, -2.704, -2.442, -2.375, -2.410, -2.918, -3.317} },
             { 1, new[] { -2.892, -2.599, -2.352, -2.169, -2.253, -2.351, -2.135, -1.952, -1.836, -1.921, -1.884, -1.263, -1.229, -1.329, -1.740, -2.182} },
             { 2, new [] { -2.970, -1.895, -1.834, -1.803, -1.963, -1.802, -1.663, -1.653, -1.673, -1.781, -1.958, -1.765, -1.715, -1.737, -1.877, -2.288} },
             { 3, new double[16] }
        };

        protected readonly Dictionary<int, double[]> _simulatedNoiseOnlyGainReductionPerPreset = new Dictionary<int, double[]>
        {
            { 0, new[] { -2.597, -2.805, -3.341, -3.291, -3.510, -3.450, -3.291, -2.879, -3.094, -3.166, -3.260, -2.652, -2.390, -2.908, -3.313, -3.749 } },
            { 1, new[] { -3.618, -4.617, -4.743, -5.210, -4.868, -5.324, -5.138, -4.216, -4.199, -5.358, -4.909, -4.404, -3.628, -3.948, -4.534, -4.731 } },
            { 2, new[] { -2.991, -2.696, -3.643, -1.934, -1.881, -1.696, -1.586, -1.414, -1.565, -1.602, -1.690, -1.568, -1.371, -1.410, -1.503, -1.774 } },
            { 3, new double[16] }
        };

        protected readonly Dictionary<int, double[]> _simulatedQuietGainReductionPerPreset = new Dictionary<int, double[]>
        {
            { 0, new[] { -4.036, -3.786, -2.956, -2.984, -2.750, -2.139, -2.212, -2.386, -2.269, -2.482, -1.804, -1.901, -1.972, -1.601, -0.526, -0.171 } },
            { 1, new[] { -4.186, -3.466, -3.487, -3.228, -2.938, -2.220, -2.784, -3.316, -3.207, -3.521, -2.724, -2.877, -2.652, -1.681, -0.458, -0.038 } },
            { 2, new[] { -3.882, -5.403, -5.098, -3.749, -3.285, -3.624, -3.577, -3.482, -3.129, -2.963, -2.354, -2.321, -2.344, -2.054, -1.211, -0.23 } },
            { 3, new double[16] }
        };

        /// <summary>
        /// Nothing is validated beyond the channel count; presetIndex only matters once a table is
        /// read.
        /// </summary>
        public SixteenChannelGainReductionCalculator(DigitalInstrumentValues parameterValues, ParameterIdentifier? quietGainParam, bool isDataSimulated, int numberOfChannels, int presetIndex)
        {
            _parameterValues = parameterValues;
            _quietGainParam = quietGainParam;
            _isDataSimulated = isDataSimulated;
            // A negative count is rejected here, before any array of that length is allocated.
            _numberOfChannels = numberOfChannels.ThrowIfNegative("numberOfChannels");
            _presetIndex = presetIndex;
        }

        /// <summary>
        /// Reads the firmware parameter and collapses its sixteen values to the tier layout chosen
        /// by _numberOfChannels.
        /// </summary>
        public virtual IReadOnlyList<double> MapToTierCorrectChannels(ParameterIdentifier firmwareParameter, int newChannelCount)
        {
            // Allocated at tier length and filled in place by the MapTo helpers; the default
            // branch replaces it.
            var gainReductionArray = new double[_numberOfChannels];
            // If the stored value is not a List<double>, the cast gives null and the indexing that
            // follows throws NullReferenceException.
            var firmwareValues = _parameterValues[firmwareParameter] as List<double>;

            switch (_numberOfChannels)
            {
                case 4:
                    gainReductionArray = MapToFourChannels(gainReductionArray, firmwareValues);
                    break;
                case 6:
                    gainReductionArray = MapToSixChannels(gainReductionArray, firmwareValues);
                    break;
                case 8:
                    gainReductionArray = MapToEightChannels(gainReductionArray, firmwareValues);
                    break;
                case 12:
                    gainReductionArray = MapToTwelveChannels(gainReductionArray, firmwareValues);
                    break;
                // Sixteen channels and any other count take the firmware list as it is, with only
                // NaN entries replaced, so the length follows the firmware list rather than
                // _numberOfChannels.
                default:
                    gainReductionArray = firmwareValues.AsArray();
                    ReplaceInvalidGainReductionValues(gainReductionArray);
                    break;
            }

            return gainReductionArray;
        }

        /// <summary>
        /// Public entry point: resolves the simulated table for the environment (null when not
        /// simulated) and hands it to the overload that applies the per-tier rules.
        /// </summary>
        public IReadOnlyList<double> GetGainAdaptationArrayWithHighFrequencyCompressionRulesApplied(double[] currentPercentages, DataLoggingEnvironmentType envType, ParameterIdentifier firmwareParameter)
        {
            return GetGainAdaptationArrayWithHighFrequencyCompressionRulesApplied(currentPercentages, GetSimulatedGainReductionFromEnvironmentType(envType), firmwareParameter);
        }

        /// <summary>
        /// Adjusts the top channel or channels of a per-channel percentage array.
        /// currentPercentages must be at least tier length, and the firmware list or table at least
        /// twelve long.
        /// </summary>
        protected virtual double[] GetGainAdaptationArrayWithHighFrequencyCompressionRulesApplied(double[] currentPercentages, double[] simulatedGainReduction, ParameterIdentifier firmwareParameter)
        {
            // Works on a copy, so the caller's array is left unchanged, and channels not named in
            // the switch keep their incoming values.
            var gainAdaptionPercentages = new double[currentPercentages.Length];
            currentPercentages.CopyTo(gainAdaptionPercentages, 0);

            // Looked up in both modes, though only the non-simulated branches use it.
            var firmwareValues = _parameterValues[firmwareParameter] as List<double>;

            switch (_numberOfChannels)
            {
                // Twelve and sixteen channels copy from currentPercentages, while 8, 6 and 4
                // replace the top slot with an average of raw firmware or table values instead of
                // a percentage.
                case 12:
                    gainAdaptionPercentages[11] = currentPercentages[10];
                    break;
                case 8:
                    // Example: simulated, preset 0, machine noise, where table indices 10 and 11
                    // are -3.181 and -2.663, so slot 7 becomes (-3.181 + -2.663) / 2 = -2.922.
                    gainAdaptionPercentages[7] = _isDataSimulated ? (simulatedGainReduction[10] + simulatedGainReduction[11]) / 2 : (firmwareValues[10] + firmwareValues[11]) / 2;
                    break;
                // Six and four channels both average band indices 8 to 11 into their last slot.
                case 6:
                    gainAdaptionPercentages[5] = _isDataSimulated ? (simulatedGainReduction[8] + simulatedGainReduction[9] + simulatedGainReduction[10] + simulatedGainReduction[11]) / 4 : (firmwareValues[8] + firmwareValues[9] + firmwareValues[10] + firmwareValues[11]) / 4;
                    break;
                case 4:
                    gainAdaptionPercentages[3] = _isDataSimulated ? (simulatedGainReduction[8] + simulatedGainReduction[9] + simulatedGainReduction[10] + simulatedGainReduction[11]) / 4 : (firmwareValues[8] + firmwareValues[9] + firmwareValues[10] + firmwareValues[11]) / 4;
                    break;
                // Slots 12 to 15 all repeat slot 11, so if slot 11 holds 0.4, the last five slots
                // all read 0.4.
                case 16:
                    gainAdaptionPercentages[12] = currentPercentages[11];
                    gainAdaptionPercentages[13] = currentPercentages[11];
                    gainAdaptionPercentages[14] = currentPercentages[11];
                    gainAdaptionPercentages[15] = currentPercentages[11];
                    break;
            }

            return gainAdaptionPercentages;
        }

        /// <summary>
        /// Returns null when not simulated, which the overload tolerates because its ternaries then
        /// take the firmware branch.
        /// </summary>
        protected virtual double[] GetSimulatedGainReductionFromEnvironmentType(DataLoggingEnvironmentType envType)
        {
            if (!_isDataSimulated)
            {
                return null;
            }

            switch (envType)
            {
                case DataLoggingEnvironmentType.NoiseOnly:
                    return _simulatedNoiseOnlyGainReductionPerPreset[_presetIndex];
                case DataLoggingEnvironmentType.MachineNoise:
                    return _simulatedMachineNoiseGainReductionPerPreset[_presetIndex];
                case DataLoggingEnvironmentType.NoiseManagement:
                    return _simulatedSpeechInNoiseGainReductionPerPreset[_presetIndex];
                case DataLoggingEnvironmentType.WindNoise:
                    return _simulatedWindNoiseGainReductionPerPreset[_presetIndex];
                // Quiet, and every environment type not listed above, falls back to the quiet
                // table.
                default:
                    return _simulatedQuietGainReductionPerPreset[_presetIndex];
            }
        }

        /// <summary>
        /// Always reads the built-in tables, regardless of _isDataSimulated, and trims them to the
        /// tier length without averaging.
        /// </summary>
        public virtual IReadOnlyList<double> GetSampleGainReductionArray(DataLoggingEnvironmentType envType)
        {
            Dictionary<int, double[]> simulatedData = null;
            switch (envType)
            {
                case DataLoggingEnvironmentType.MachineNoise:
                    simulatedData = _simulatedMachineNoiseGainReductionPerPreset;
                    break;
                case DataLoggingEnvironmentType.NoiseManagement:
                    simulatedData = _simulatedSpeechInNoiseGainReductionPerPreset;
                    break;
                case DataLoggingEnvironmentType.NoiseOnly:
                    simulatedData = _simulatedNoiseOnlyGainReductionPerPreset;
                    break;
                case DataLoggingEnvironmentType.WindNoise:
                    simulatedData = _simulatedWindNoiseGainReductionPerPreset;
                    break;
                case DataLoggingEnvironmentType.Quiet:
                    simulatedData = _simulatedQuietGainReductionPerPreset;
                    break;
            }

            return MapSimulatedDataToCorrectChannels(simulatedData);
        }

        /// <summary>
        /// Copies table entries block by block, so tiers of 4, 6, 8, 12 and 16 get the first 4, 6,
        /// 8, 12 or 16 entries directly. A tier of 8, for example, gets indices 0 to 7 rather than
        /// averaged bands as in the firmware mapping.
        /// </summary>
        private double[] MapSimulatedDataToCorrectChannels(IReadOnlyDictionary<int, double[]> simulatedGainReduction)
        {
            // A tier under four channels throws IndexOutOfRangeException on the first four copies,
            // and entries not reached by any block stay 0.
            var gainReductionArray = new double[_numberOfChannels];

            // copy first four channels
            gainReductionArray[0] = simulatedGainReduction[_presetIndex][0];
            gainReductionArray[1] = simulatedGainReduction[_presetIndex][1];
            gainReductionArray[2] = simulatedGainReduction[_presetIndex][2];
            gainReductionArray[3] = simulatedGainReduction[_presetIndex][3];

            // copy 5,6
            if (gainReductionArray.Length >= 6)
            {
                gainReductionArray[4] = simulatedGainReduction[_presetIndex][4];
                gainReductionArray[5] = simulatedGainReduction[_presetIndex][5];
            }

            // copy 7,8
            if (gainReductionArray.Length >= 8)
            {
                gainReductionArray[6] = simulatedGainReduction[_presetIndex][6];
                gainReductionArray[7] = simulatedGainReduction[_presetIndex][7];
            }

            // copy 9,10,11,12
            if (gainReductionArray.Length >= 12)
            {
                gainReductionArray[8] = simulatedGainReduction[_presetIndex][8];
                gainReductionArray[9] = simulatedGainReduction[_presetIndex][9];
                gainReductionArray[10] = simulatedGainReduction[_presetIndex][10];
                gainReductionArray[11] = simulatedGainReduction[_presetIndex][11];
            }

            // copy 13,14,15,16
            if (gainReductionArray.Length >= 16)
            {
                gainReductionArray[12] = simulatedGainReduction[_presetIndex][12];
                gainReductionArray[13] = simulatedGainReduction[_presetIndex][13];
                gainReductionArray[14] = simulatedGainReduction[_presetIndex][14];
                gainReductionArray[15] = simulatedGainReduction[_presetIndex][15];
            }

            return gainReductionArray;
        }

        /// <summary>
        /// Replaces NaN in place with 0, while infinities and other values pass through. Each MapTo
        /// helper calls this after averaging, because a single NaN band turns the whole average
        /// into NaN.
        /// </summary>
        private static void ReplaceInvalidGainReductionValues(IList<double> gainReductionArray)
        {
            for (var channelIndex = 0; channelIndex < gainReductionArray.Count; channelIndex++)
            {
                if (double.IsNaN(gainReductionArray[channelIndex]))
                {
                    gainReductionArray[channelIndex] = 0;
                }
            }
        }

        /// <summary>
        /// Four channels: two pairs of bands, then four bands, then the upper eight, so band
        /// coverage widens toward the top.
        /// </summary>
        private static double[] MapToFourChannels(double[] gainReductionArray, IReadOnlyList<double> firmwareValues)
        {
            // Example: firmware bands 0 and 1 of -2 and -4 give channel 0 = -3. If band 1 were
            // NaN, the sum would be NaN and the channel would end as 0.
            gainReductionArray[0] = (firmwareValues[0] + firmwareValues[1]) / 2;
            gainReductionArray[1] = (firmwareValues[2] + firmwareValues[3]) / 2;
            gainReductionArray[2] = (firmwareValues[4] + firmwareValues[5] + firmwareValues[6] + firmwareValues[7]) / 4;
            gainReductionArray[3] = (firmwareValues[8] + firmwareValues[9] + firmwareValues[10] + firmwareValues[11] + firmwareValues[12] + firmwareValues[13] + firmwareValues[14] + firmwareValues[15]) / 8;
            ReplaceInvalidGainReductionValues(gainReductionArray);

            return gainReductionArray;
        }

        /// <summary>
        /// Six channels: bands 0 and 1 are copied, bands 2 to 7 are averaged in pairs, and bands 8
        /// to 15 are averaged into the last channel.
        /// </summary>
        private static double[] MapToSixChannels(double[] gainReductionArray, IReadOnlyList<double> firmwareValues)
        {
            gainReductionArray[0] = firmwareValues[0];
            gainReductionArray[1] = firmwareValues[1];
            gainReductionArray[2] = (firmwareValues[2] + firmwareValues[3]) / 2;
            gainReductionArray[3] = (firmwareValues[4] + firmwareValues[5]) / 2;
            gainReductionArray[4] = (firmwareValues[6] + firmwareValues[7]) / 2;
            gainReductionArray[5] = (firmwareValues[8] + firmwareValues[9] + firmwareValues[10] + firmwareValues[11] + firmwareValues[12] + firmwareValues[13] + firmwareValues[14] + firmwareValues[15]) / 8;
            ReplaceInvalidGainReductionValues(gainReductionArray);

            return gainReductionArray;
        }

        /// <summary>
        /// Eight channels: bands 0 to 3 are copied, bands 4 to 9 are averaged in pairs, and the top
        /// six bands are averaged into channel 7.
        /// </summary>
        private static double[] MapToEightChannels(double[] gainReductionArray, IReadOnlyList<double> firmwareValues)
        {
            gainReductionArray[0] = firmwareValues[0];
            gainReductionArray[1] = firmwareValues[1];
            gainReductionArray[2] = firmwareValues[2];
            gainReductionArray[3] = firmwareValues[3];
            gainReductionArray[4] = (firmwareValues[4] + firmwareValues[5]) / 2;
            gainReductionArray[5] = (firmwareValues[6] + firmwareValues[7]) / 2;
            gainReductionArray[6] = (firmwareValues[8] + firmwareValues[9]) / 2;
            gainReductionArray[7] = (firmwareValues[10] + firmwareValues[11] + firmwareValues[12] + firmwareValues[13] + firmwareValues[14] + firmwareValues[15]) / 6;
            ReplaceInvalidGainReductionValues(gainReductionArray);

            return gainReductionArray;
        }

        /// <summary>
        /// Twelve channels: bands 0 to 9 are copied, bands 10 and 11 are averaged, and bands 12 to
        /// 15 are averaged into channel 11.
        /// </summary>
        private static double[] MapToTwelveChannels(double[] gainReductionArray, IReadOnlyList<double> firmwareValues)
        {
            gainReductionArray[0] = firmwareValues[0];
            gainReductionArray[1] = firmwareValues[1];
            gainReductionArray[2] = firmwareValues[2];
            gainReductionArray[3] = firmwareValues[3];
            gainReductionArray[4] = firmwareValues[4];
            gainReductionArray[5] = firmwareValues[5];
            gainReductionArray[6] = firmwareValues[6];
            gainReductionArray[7] = firmwareValues[7];
            gainReductionArray[8] = firmwareValues[8];
            gainReductionArray[9] = firmwareValues[9];
            gainReductionArray[10] = (firmwareValues[10] + firmwareValues[11]) / 2;
            // Example: bands 12 to 15 of -1, -2, -3 and -2 give -8 / 4 = -2 for channel 11.
            gainReductionArray[11] = (firmwareValues[12] + firmwareValues[13] + firmwareValues[14] + firmwareValues[15]) / 4;
            ReplaceInvalidGainReductionValues(gainReductionArray);

            return gainReductionArray;
        }
    }
}
