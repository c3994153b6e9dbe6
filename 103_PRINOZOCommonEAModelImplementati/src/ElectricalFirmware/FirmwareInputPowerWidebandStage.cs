/*
 * Converts spectra between dB and linear power on a fixed input definition, subtracting a 6 dB
 * offset towards the ear and adding it back away from it. Towards the ear, a single tone is first
 * spread into a full spectrum on that definition, with every other bin at -300 dB. The towards-ear
 * work sits in a static method so FastLogMeanWidebandStage can reuse it. That method also records
 * the dB spectrum, before conversion, in intermediateModelData and creates that object when the
 * caller passes null.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    public class FirmwareInputPowerWidebandStage : IBiDirectionalModelCalculation, IModelStage
    {
        // Extra 6 dB to compensate for uINT16 saturation of 10k point puretone
        private const double Adjustment = 6d;
        /// <summary>
        /// Required to be non-null; every towards-ear result is labelled with it.
        /// </summary>
        private readonly SpectrumDefinition _inputSpectrumDefinition;

        private readonly ICategorizedLogger _log;

        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        public FirmwareInputPowerWidebandStage(SpectrumDefinition inputSpectrumDefinition,
            ICategorizedLogger logger = null)
        {
            _inputSpectrumDefinition = inputSpectrumDefinition.ThrowIfNull(nameof(inputSpectrumDefinition));
            _log = logger ?? DiscardCategorizedLogger.Common;
        }

        /// <summary>
        /// Only the first tone is used, and its frequency must resolve to a bin of
        /// modelSpectrumDefinition through IndexForFrequency.
        /// </summary>
        private static double[] CreateSingleToneSpectrumData(Spectrum input,
            SpectrumDefinition modelSpectrumDefinition)
        {
            var tone = input.Tones.First();
            var frequency = tone.Frequency;
            var result = new double[modelSpectrumDefinition.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = -300; // NoiseFloorLimit
            }
            result[modelSpectrumDefinition.IndexForFrequency(frequency)] = tone.Level;

            return result;
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            return ProcessTowardsEarCalculation(input, _inputSpectrumDefinition, ref intermediateModelData);
        }

        /// <summary>
        /// A broadband input's values are relabelled with inputSpectrumDefinition rather than
        /// input.Definition, so the two need the same bin count. Example: 66 dB becomes 10^((66 -
        /// 6) / 10) = 10^6.
        /// </summary>
        public static Spectrum ProcessTowardsEarCalculation(Spectrum input, SpectrumDefinition inputSpectrumDefinition,
            ref IntermediateModelData intermediateModelData)
        {
            var resultValues = input.IsSingleTone
                ? CreateSingleToneSpectrumData(input, inputSpectrumDefinition)
                : input.ValuesList.ToArray();
            // Because the parameter is ref, a null argument comes back to the caller as a new
            // object holding the recorded input.
            intermediateModelData = intermediateModelData ?? new IntermediateModelData();
            intermediateModelData.FirmwareInputPowerStageInput = new Spectrum(resultValues, inputSpectrumDefinition);
            for (int i = 0; i < resultValues.Length; i++)
            {
                resultValues[i] = System.Math.Pow(10, (resultValues[i] - Adjustment) * 0.1);
            }
            return new Spectrum(resultValues, inputSpectrumDefinition);
        }

        /// <summary>
        /// Inverts the towards-ear conversion: 10^6 becomes 60 + 6 = 66 dB. A single tone is
        /// instead rebuilt as a one-bin spectrum at its own frequency.
        /// </summary>
        public Spectrum ProcessAwayFromEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            if (input.IsSingleTone)
            {
                var tone = input.Tones.First();

                return new Spectrum(new[] { tone }, SpectrumDefinition.Create(new[] { tone.Frequency }));
            }
            var result = new double[input.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = System.Math.Log10(input.GetLevel(i)) * 10 + Adjustment;
            return new Spectrum(result, input.Definition);
        }

        /// <summary>
        /// The clone gets the same definition and logger.
        /// </summary>
        public FirmwareInputPowerWidebandStage Clone()
        {
            return new FirmwareInputPowerWidebandStage(_inputSpectrumDefinition, _log);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return new DigitalInstrumentValues();
        }

        public ModelStageType ModelStageType => ModelStageType.FirmwareInput;
    }
}
