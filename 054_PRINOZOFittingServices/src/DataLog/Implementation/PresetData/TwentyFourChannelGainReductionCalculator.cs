/*
 * Converts per-channel gain reduction data to the channel count of a device tier by passing
 * everything through a 24-channel intermediate form. Firmware arrays and the base class's
 * simulated arrays hold 16 values, and these are widened to 24 by copying slot 0, doubling slots 1
 * to 8 and moving 9 to 15 up to 17 to 23; the quiet gain parameter already holds 24 values. The 24
 * values are then averaged down in fixed groups for 20, 16, 12 or 10 channel tiers. A separate
 * step copies the high-frequency value in slot 19 into the top slots for each tier.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    public class TwentyFourChannelGainReductionCalculator : SixteenChannelGainReductionCalculator
    {
        /// <summary>
        /// Width of the intermediate form and the channel count of the largest tier. Every
        /// reduction below expects input of exactly this length.
        /// </summary>
        private const int FlagshipChannelCount = 24;

        /// <summary>
        /// Adds no state of its own; every argument goes to the base class, whose fields
        /// (_parameterValues, _quietGainParam, _isDataSimulated, _numberOfChannels, _presetIndex)
        /// are used throughout.
        /// </summary>
        public TwentyFourChannelGainReductionCalculator(
            DigitalInstrumentValues parameterValues,
            ParameterIdentifier? quietGainParam,
            bool isDataSimulated,
            int numberOfChannels,
            int presetIndex)
            : base(parameterValues, quietGainParam, isDataSimulated, numberOfChannels, presetIndex)
        {
        }

        /// <summary>
        /// Reads the firmware parameter into 24-channel form, then reduces it. When newChannelCount
        /// is 24, the 24-entry array comes back as it is.
        /// </summary>
        public override IReadOnlyList<double> MapToTierCorrectChannels(
            ParameterIdentifier firmwareParameter,
            int newChannelCount)
        {
            return ReduceTwentyFourChannelGainAdaptationForTier(
                GetTwentyFourChannelRepresentation(firmwareParameter),
                newChannelCount);
        }

        /// <summary>
        /// The incoming currentPercentages argument is replaced right away, so its value is never
        /// used. Simulated data uses simulatedGainReduction, and real data uses the 24-channel form
        /// of the firmware parameter.
        /// </summary>
        protected override double[] GetGainAdaptationArrayWithHighFrequencyCompressionRulesApplied(
            double[] currentPercentages,
            double[] simulatedGainReduction,
            ParameterIdentifier firmwareParameter)
        {
            currentPercentages = _isDataSimulated
                ? simulatedGainReduction
                : GetTwentyFourChannelRepresentation(firmwareParameter);

            // Works on a copy so that each case can read untouched values from currentPercentages
            // while overwriting slots in finalPercentages. The result keeps the source length,
            // whatever the tier.
            var finalPercentages = new double[currentPercentages.Length];
            currentPercentages.CopyTo(finalPercentages, 0);

            switch(_numberOfChannels)
            {
                // Flagship tier: slots 20 to 23 all take slot 19's value. For example, if slot 19
                // holds -4, slots 19 to 23 all read -4.
                case FlagshipChannelCount:
                    finalPercentages[20] = currentPercentages[19];
                    finalPercentages[21] = currentPercentages[19];
                    finalPercentages[22] = currentPercentages[19];
                    finalPercentages[23] = currentPercentages[19];
                    break;
                case 20:
                    finalPercentages[18] = currentPercentages[19];
                    finalPercentages[19] = currentPercentages[19];
                    break;
                case 16:
                    if(_isDataSimulated)
                    {
                        finalPercentages[14] = simulatedGainReduction[19];
                        finalPercentages[15] = simulatedGainReduction[19];
                    }
                    else
                    {
                        finalPercentages[14] = currentPercentages[19];
                        finalPercentages[15] = currentPercentages[19];
                    }
                    break;
                case 12:
                    if(_isDataSimulated)
                    {
                        // Slot 11 gets the mean of slots 17 to 19. For example, -3, -6 and -9 give
                        // -6.
                        finalPercentages[11] =
                            (simulatedGainReduction[17] +
                             simulatedGainReduction[18] +
                             simulatedGainReduction[19]) / 3.0;
                    }
                    else
                    {
                        finalPercentages[11] =
                            (currentPercentages[17] +
                             currentPercentages[18] +
                             currentPercentages[19]) / 3.0;
                    }
                    break;
                case 10:
                    if(_isDataSimulated)
                    {
                        finalPercentages[9] =
                            (simulatedGainReduction[17] +
                             simulatedGainReduction[18] +
                             simulatedGainReduction[19]) / 3.0;
                    }
                    else
                    {
                        finalPercentages[9] =
                            (currentPercentages[17] +
                             currentPercentages[18] +
                             currentPercentages[19]) / 3.0;
                    }
                    // Any other channel count, 24 excluded, falls through unchanged, so the copy
                    // is returned as it is.
                    break;
            }

            return finalPercentages;
        }

        protected override double[] GetSimulatedGainReductionFromEnvironmentType(
            DataLoggingEnvironmentType envType)
        {
            // Returns null for real data, so callers must only use the result when the data is
            // simulated.
            if(!_isDataSimulated) return null;

            var gainReduction = base.GetSimulatedGainReductionFromEnvironmentType(envType);

            // Widens the base class's 16-entry array to 24 with the same slot pattern as
            // GetTwentyFourChannelRepresentation. The base array must have at least 16 entries, or
            // the indexing throws.
            return new[] {
                gainReduction[0], gainReduction[1], gainReduction[1],
                gainReduction[2], gainReduction[2], gainReduction[3],
                gainReduction[3], gainReduction[4], gainReduction[4],
                gainReduction[5], gainReduction[5], gainReduction[6],
                gainReduction[6], gainReduction[7], gainReduction[7],
                gainReduction[8], gainReduction[8], gainReduction[9],
                gainReduction[10], gainReduction[11], gainReduction[12],
                gainReduction[13], gainReduction[14], gainReduction[15]
            };
        }

        public override IReadOnlyList<double> GetSampleGainReductionArray(DataLoggingEnvironmentType envType)
        {
            // Stays a zero-filled array of tier length for any environment type not listed below.
            var gainAdaptationArray = new double[_numberOfChannels];

            switch(envType)
            {
                case DataLoggingEnvironmentType.MachineNoise:
                    // The simulated per-preset tables come from the base class and are indexed by
                    // _presetIndex, so that index must be within their range.
                    gainAdaptationArray = _simulatedMachineNoiseGainReductionPerPreset[_presetIndex];
                    break;
                case DataLoggingEnvironmentType.NoiseManagement:
                    gainAdaptationArray = _simulatedSpeechInNoiseGainReductionPerPreset[_presetIndex];
                    break;
                case DataLoggingEnvironmentType.NoiseOnly:
                    gainAdaptationArray = _simulatedNoiseOnlyGainReductionPerPreset[_presetIndex];
                    break;
                case DataLoggingEnvironmentType.WindNoise:
                    gainAdaptationArray = _simulatedWindNoiseGainReductionPerPreset[_presetIndex];
                    break;
                case DataLoggingEnvironmentType.Quiet:
                    gainAdaptationArray = _simulatedQuietGainReductionPerPreset[_presetIndex];
                    break;
            }

            // Expand the 16 channel simulated array to 24 channel format
            gainAdaptationArray = ExpandSixteenChannelGainAdaptationToTwentyFourChannel(gainAdaptationArray);

            // Reduce the 24 channel format array to the desired size for the tier.
            gainAdaptationArray = ReduceTwentyFourChannelGainAdaptationForTier(
                gainAdaptationArray,
                _numberOfChannels);

            // An unlisted environment always gives zeros: a 16-length zero array widens to 24
            // zeros, and any other length not 24 also becomes 24 zeros. When the stored array
            // already has 24 entries and the tier has 24 channels, that stored array itself is
            // returned, not a copy.
            return gainAdaptationArray;
        }
        #region Static Helper Methods

        /// <summary>
        /// Unsupported combinations give zeros, not an error. Input that is not 24 long, or a
        /// channel count other than 20, 16, 12 or 10, yields a zero array of the requested length.
        /// </summary>
        private static double[] ReduceTwentyFourChannelGainAdaptationForTier(
            double[] gainAdaptationArray,
            int newChannelCount)
        {
            if(gainAdaptationArray.Length == newChannelCount)
            {
                return gainAdaptationArray;
            }

            var output = new double[newChannelCount];

            if(gainAdaptationArray.Length != FlagshipChannelCount)
            {
                return output;
            }

            switch(newChannelCount)
            {
                case 20:
                    // For 20 channels, slots 0 to 16 pass through, then 17–18 and 19–20 are
                    // averaged in pairs and 21–23 as a triple. For example, -2, -4 and -6 give -4
                    // in output slot 19.
                    for(var i = 0; i < 17; ++i)
                    {
                        output[i] = gainAdaptationArray[i];
                    }
                    output[17] = (gainAdaptationArray[17] + gainAdaptationArray[18]) / 2.0;
                    output[18] = (gainAdaptationArray[19] + gainAdaptationArray[20]) / 2.0;
                    output[19] = (gainAdaptationArray[21] + gainAdaptationArray[22] + gainAdaptationArray[23]) / 3.0;
                    break;
                case 16:
                    // For 16 channels, slots 0 to 9 pass through; 10–12 and 14–16 are triples, 13
                    // stands alone, 17–18 and 19–20 are pairs, and 21–23 is a triple.
                    for(var i = 0; i < 10; ++i)
                    {
                        output[i] = gainAdaptationArray[i];
                    }
                    output[10] = (gainAdaptationArray[10] + gainAdaptationArray[11] + gainAdaptationArray[12]) / 3.0;
                    output[11] = gainAdaptationArray[13];
                    output[12] = (gainAdaptationArray[14] + gainAdaptationArray[15] + gainAdaptationArray[16]) / 3.0;
                    output[13] = (gainAdaptationArray[17] + gainAdaptationArray[18]) / 2.0;
                    output[14] = (gainAdaptationArray[19] + gainAdaptationArray[20]) / 2.0;
                    output[15] = (gainAdaptationArray[21] + gainAdaptationArray[22] + gainAdaptationArray[23]) / 3.0;
                    break;
                case 12:
                    // For 12 channels, slots 0 to 7 pass through, then the pairs and quadruples
                    // shown follow; output slot 11 averages input slots 17 to 20.
                    for(var i = 0; i < 8; ++i)
                    {
                        output[i] = gainAdaptationArray[i];
                    }
                    output[8] = (gainAdaptationArray[8] + gainAdaptationArray[9]) / 2.0;
                    output[9] =
                        (gainAdaptationArray[10] +
                         gainAdaptationArray[11] +
                         gainAdaptationArray[12] +
                         gainAdaptationArray[13]) / 4.0;
                    output[10] = (gainAdaptationArray[14] + gainAdaptationArray[15] + gainAdaptationArray[16]) / 3.0;
                    output[11] =
                        (gainAdaptationArray[17] +
                         gainAdaptationArray[18] +
                         gainAdaptationArray[19] +
                         gainAdaptationArray[20]) / 4.0;
                    break;
                case 10:
                    // For 10 channels, slots 0 to 3 pass through, then three pairs, a quadruple, a
                    // triple and a final quadruple over input slots 17 to 20.
                    for(var i = 0; i < 4; ++i)
                    {
                        output[i] = gainAdaptationArray[i];
                    }
                    output[4] = (gainAdaptationArray[4] + gainAdaptationArray[5]) / 2.0;
                    output[5] = (gainAdaptationArray[6] + gainAdaptationArray[7]) / 2.0;
                    output[6] = (gainAdaptationArray[8] + gainAdaptationArray[9]) / 2.0;
                    output[7] =
                        (gainAdaptationArray[10] +
                         gainAdaptationArray[11] +
                         gainAdaptationArray[12] +
                         gainAdaptationArray[13]) / 4.0;
                    output[8] = (gainAdaptationArray[14] + gainAdaptationArray[15] + gainAdaptationArray[16]) / 3.0;
                    output[9] =
                        (gainAdaptationArray[17] +
                          gainAdaptationArray[18] +
                          gainAdaptationArray[19] +
                          gainAdaptationArray[20]) / 4.0;
                    break;
            }

            // A NaN in any averaged input carries into its output slot, and this pass sets such
            // slots to 0.
            for(var i = 0; i < output.Length; ++i)
            {
                if(double.IsNaN(output[i]))
                {
                    output[i] = 0;
                }
            }

            return output;
        }

        /// <summary>
        /// Builds the intermediate form for one firmware parameter. Every stored value is turned
        /// into -|v|, so the resulting reductions are never positive.
        /// </summary>
        private double[] GetTwentyFourChannelRepresentation(ParameterIdentifier firmwareParameter)
        {
            var adaptations = new double[FlagshipChannelCount];
            // If the stored value is not a List<double>, percentages is null and the indexing
            // below throws a NullReferenceException.
            var percentages = (_parameterValues[firmwareParameter] as List<double>)?
                .Select(value => 0.0 - System.Math.Abs(value)).ToList();

            // The quiet gain parameter is already stored with 24 values, one per slot, so it needs
            // at least 24 entries.
            if(firmwareParameter == _quietGainParam)
            {
                for(var i = 0; i < adaptations.Length; ++i)
                {
                    adaptations[i] = percentages[i];
                }
            }
            else
            {
                // Other parameters hold 16 values: entries 1 to 8 each fill two adjacent slots,
                // and entries 9 to 15 fill slots 17 to 23. For example, percentages[3] = -5 sets
                // slots 5 and 6 to -5.
                adaptations[0] = percentages[0];
                adaptations[1] = percentages[1];
                adaptations[2] = percentages[1];
                adaptations[3] = percentages[2];
                adaptations[4] = percentages[2];
                adaptations[5] = percentages[3];
                adaptations[6] = percentages[3];
                adaptations[7] = percentages[4];
                adaptations[8] = percentages[4];
                adaptations[9] = percentages[5];
                adaptations[10] = percentages[5];
                adaptations[11] = percentages[6];
                adaptations[12] = percentages[6];
                adaptations[13] = percentages[7];
                adaptations[14] = percentages[7];
                adaptations[15] = percentages[8];
                adaptations[16] = percentages[8];
                adaptations[17] = percentages[9];
                adaptations[18] = percentages[10];
                adaptations[19] = percentages[11];
                adaptations[20] = percentages[12];
                adaptations[21] = percentages[13];
                adaptations[22] = percentages[14];
                adaptations[23] = percentages[15];
            }

            return adaptations;
        }

        /// <summary>
        /// Same widening pattern as the firmware mapping, applied to the simulated arrays. A
        /// 24-entry input is returned as the same array, and any length other than 16 or 24 gives
        /// 24 zeros.
        /// </summary>
        private static double[] ExpandSixteenChannelGainAdaptationToTwentyFourChannel(double[] gainAdaptationArray)
        {
            if(gainAdaptationArray.Length == FlagshipChannelCount)
            {
                return gainAdaptationArray;
            }

            if(gainAdaptationArray.Length != 16)
            {
                return new double[FlagshipChannelCount];
            }

            var output = new double[FlagshipChannelCount];

            output[0] = gainAdaptationArray[0];
            output[1] = gainAdaptationArray[1];
            output[2] = gainAdaptationArray[1];
            output[3] = gainAdaptationArray[2];
            output[4] = gainAdaptationArray[2];
            output[5] = gainAdaptationArray[3];
            output[6] = gainAdaptationArray[3];
            output[7] = gainAdaptationArray[4];
            output[8] = gainAdaptationArray[4];
            output[9] = gainAdaptationArray[5];
            output[10] = gainAdaptationArray[5];
            output[11] = gainAdaptationArray[6];
            output[12] = gainAdaptationArray[6];
            output[13] = gainAdaptationArray[7];
            output[14] = gainAdaptationArray[7];
            output[15] = gainAdaptationArray[8];
            output[16] = gainAdaptationArray[8];
            output[17] = gainAdaptationArray[9];
            output[18] = gainAdaptationArray[10];
            output[19] = gainAdaptationArray[11];
            output[20] = gainAdaptationArray[12];
            output[21] = gainAdaptationArray[13];
            output[22] = gainAdaptationArray[14];
            output[23] = gainAdaptationArray[15];

            // Clears NaN values carried over from the 16-entry input, so that later averaging does
            // not spread them.
            for(var i = 0; i < output.Length; ++i)
            {
                if(double.IsNaN(output[i]))
                {
                    output[i] = 0;
                }
            }

            return output;
        }

        #endregion
    }
}
