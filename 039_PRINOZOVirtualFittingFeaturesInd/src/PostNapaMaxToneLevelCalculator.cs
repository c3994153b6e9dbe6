/*
 * Finds the highest saturation level that an indicator tone may reach for a given receiver and
 * optional acoustic plumbing. GetMaxToneLevel looks up the tone for the key and falls back to a
 * private VC tone entry when none is set. It adds any plumbing gain to the receiver's system
 * saturation, then takes the highest level across the tone's frequencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    public class PostNapaMaxToneLevelCalculator
    {
        /// <summary>
        /// Tone providers per indicator key; a key's list may be empty, which triggers the private
        /// fallback below.
        /// </summary>
        private readonly IDictionary<IndicatorKey, IList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>> _tonePvps;

        public PostNapaMaxToneLevelCalculator(IDictionary<IndicatorKey, IList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>> tonePvps)
        {
            this._tonePvps = tonePvps;
        }

        public int GetMaxToneLevel(IndicatorKey indicatorKey, IModelInputReceiverData receiverData, IModelInputAcousticPlumbingData acousticPlumbingData)
        {
            // The dictionary indexer throws if the key is absent; an empty list yields null here.
            var indicatorTonePvp = _tonePvps[indicatorKey].FirstOrDefault();

            // if not explicitly defined, use VC increase tone for VC steps and VC min/max tone for the revert
            if (indicatorTonePvp == null)
            {
                if (indicatorKey.IndicatorType == IndicatorEvent.VCIncrease)
                {
                    indicatorTonePvp = _tonePvps[new IndicatorKey("PrivateVCIncrease")][0];
                }
                else if (indicatorKey.IndicatorType == IndicatorEvent.VCDecrease)
                {
                    indicatorTonePvp = _tonePvps[new IndicatorKey("PrivateVCDecrease")][0];
                }
                else if (indicatorKey.IndicatorType == IndicatorEvent.VCSteps)
                {
                    // VC steps share the private VC increase tone instead of having an entry of
                    // their own.
                    indicatorTonePvp = _tonePvps[new IndicatorKey("PrivateVCIncrease")][0];
                }
                else if (indicatorKey.IndicatorType == IndicatorEvent.VCMax)
                {
                    indicatorTonePvp = _tonePvps[new IndicatorKey("PrivateVCMax")][0];
                }
                else if (indicatorKey.IndicatorType == IndicatorEvent.VCMin)
                {
                    indicatorTonePvp = _tonePvps[new IndicatorKey("PrivateVCMin")][0];
                }
            }

            var saturation = receiverData.SystemSaturation;

            if (acousticPlumbingData?.AcousticPlumbingItemGain != null)
            {
                // The two are combined through the saturation type's own addition, so the plumbing
                // gain affects every level read below.
                saturation += acousticPlumbingData.AcousticPlumbingItemGain;
            }

            // Starting at the lowest double lets the first frequency's level always replace it.
            var highestLevel = double.MinValue;

            foreach (var frequency in indicatorTonePvp.ParameterValue.AcousticValue.Frequencies)
            {
                var roundedFrequency = saturation.Definition.RoundFrequency((int)frequency);
                var tone = saturation.GetToneDefinedForFrequency(roundedFrequency);

                highestLevel = Math.Max(highestLevel, tone.Level);
            }

            // The cast truncates toward zero, so a level of 84.7 becomes 84.
            return (int)highestLevel;
        }
    }
}
