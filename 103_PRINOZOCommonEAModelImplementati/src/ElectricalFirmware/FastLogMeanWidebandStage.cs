/*
 * Maps a wideband power spectrum onto the output (MECO) spectrum by a weighted sum per output bin,
 * converted to dB. A single-tone input is first widened into a full power spectrum by the static
 * calculation of FirmwareInputPowerWidebandStage, which also stores the dB input in
 * intermediateModelData. The tone bin is then reset to the tone's own power. The broadband
 * weights, the output definition and a broadband level correction are each fetched once from the
 * injected providers and cached. The correction is added only when the call is not treated as
 * pure-tone processing.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    public class FastLogMeanWidebandStage : IModelStage, ICareAboutPuretoneHistory
    {
        [NeedsDependency]
        private readonly IConstantSet _constantSet;
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        /// <summary>
        /// The definition onto which a single tone is widened; the constructor requires it to be
        /// non-null.
        /// </summary>
        private SpectrumDefinition _inputSpectrumDefinition;

        [NonSerialized] private SpectrumDefinition _outputSpectrumDefinition;

        /// <summary>
        /// One row per output bin from the broadband matrix, each holding as many values as that
        /// matrix row.
        /// </summary>
        [NonSerialized] private IList<double[]> _transformationSpectrumLevels;
        /// <summary>
        /// Nullable so that a correction of zero still counts as loaded.
        /// </summary>
        [NonSerialized] private double? _mecEnvelopeBroadbandLevelCorrection;
        [NonSerialized] private IInputMatrix _broadbandTransformationMatrix;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public FastLogMeanWidebandStage(SpectrumDefinition inputSpectrumDefinition, ICategorizedLogger logger = null)
        {
            _inputSpectrumDefinition = inputSpectrumDefinition.ThrowIfNull(nameof(inputSpectrumDefinition));
        }

        /// <summary>
        /// When intermediateModelData exists, its IsPuretoneInput flag decides; only without it
        /// does the input's own single-tone state decide.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            var doPuretoneProcessing = intermediateModelData?.IsPuretoneInput ?? input.IsSingleTone;
            return ProcessTowardsEar(input, doPuretoneProcessing, modelInputSource, ref intermediateModelData);
        }

        /// <summary>
        /// The flag controls only the level correction; whether a single tone is widened depends on
        /// input.IsSingleTone alone.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, bool doPuretoneProcessing, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            if (input.IsSingleTone)
            {
                input = MakeSpectrumFromSingleTone(input, ref intermediateModelData);
            }

            var result = new double[OutputSpectrumDefinition.Count];
            var outputCount = OutputSpectrumDefinition.Frequencies.Count();
            var inputLevels = input.Levels.ToArray();
            var micEnvBroadbandCorrection = GetMECEnvelopeBroadbandLevelCorrection();

            for (int outIndex = 0; outIndex < outputCount; outIndex++)
            {
                var transformationSpectrum = GetTransformationSpectrum(outIndex);
                double sum = 0;
                for (int inIndex = 0; inIndex < input.Count; inIndex++)
                    sum += inputLevels[inIndex] * transformationSpectrum[inIndex];

                // Dividing by 256 lowers every level by about 24.08 dB (10·log10 256). Example: a
                // sum of 25600 gives 10·log10(100) = 20 dB. Epsilon and Abs keep a zero or
                // negative sum out of log10.
                var outputlevel = 10 * Math.Log10(Math.Abs(sum + double.Epsilon) / 256d);

                if (!doPuretoneProcessing)
                    outputlevel += micEnvBroadbandCorrection;

                result[outIndex] = outputlevel;
            }

            return new Spectrum(result, OutputSpectrumDefinition);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return new DigitalInstrumentValues();
        }

        public ModelStageType ModelStageType => ModelStageType.PdspMix;

        private SpectrumDefinition OutputSpectrumDefinition
        {
            get  { return _outputSpectrumDefinition ?? (_outputSpectrumDefinition = _modelSpectrumProvider.GetMECOSpectrumDefinition());}
        }

        private IInputMatrix BroadbandTransformationMatrix
        {
            get
                {
                return _broadbandTransformationMatrix ??
                       (_broadbandTransformationMatrix = _constantSet.GetConstant<IInputMatrix>(ConstantTargets.Broadband));
            }
        }

        /// <summary>
        /// The row count follows OutputSpectrumDefinition.Count, and the inner loop in
        /// ProcessTowardsEar needs each row to be at least as long as the input.
        /// </summary>
        private double[] GetTransformationSpectrum(int index)
        {
            if (_transformationSpectrumLevels == null)
            {
                _transformationSpectrumLevels = new List<double[]>(OutputSpectrumDefinition.Count);
                var envMicConstant = BroadbandTransformationMatrix;
                for (int inputIndex = 0; inputIndex < OutputSpectrumDefinition.Count; inputIndex++)
                {
                    var inputValues = envMicConstant[inputIndex];
                    _transformationSpectrumLevels.Add(inputValues.ToArray(inputValues.Count));
                }
            }
            return _transformationSpectrumLevels[index];
        }

        /// <summary>
        /// Read once from the broadband constant target and reused by later calls.
        /// </summary>
        private double GetMECEnvelopeBroadbandLevelCorrection()
        {
            if (!_mecEnvelopeBroadbandLevelCorrection.HasValue)
            {
                _mecEnvelopeBroadbandLevelCorrection = _constantSet.GetConstant<IMECEnvelopeBroadbandLevelCorrection>(ConstantTargets.Broadband).Value;
            }
            return _mecEnvelopeBroadbandLevelCorrection.Value;
        }

        /// <summary>
        /// The widening fills every bin with a -300 dB floor and subtracts the 6 dB adjustment; the
        /// tone bin is then overwritten without that adjustment. Example: a 60 dB tone becomes 10^6
        /// in its bin, while floor bins hold 10^-30.6.
        /// </summary>
        private Spectrum MakeSpectrumFromSingleTone(Spectrum input,
            ref IntermediateModelData intermediateModelData)
        {
            var tone = input.Tones.First();
            var tonalInput = new Spectrum(new[] { tone.Level }, new SpectrumDefinition(new[] { tone.Frequency }));
            var toneSpectrum = FirmwareInputPowerWidebandStage.ProcessTowardsEarCalculation(tonalInput, _inputSpectrumDefinition, ref intermediateModelData);

            var indexOfTone = toneSpectrum.Definition.IndexForFrequency(tone.Frequency);

            var values = toneSpectrum.ValuesList.ToArray(); // Current spectrum is all noise floor, so we need to overwrite the tone with the actual tone level
            // The tone bin now holds the tone level converted to power, like the other bins from
            // the conversion.
            values[indexOfTone] = Math.Pow(10, tone.Level / 10d);

            return new Spectrum(values, toneSpectrum.Definition);
        }
    }
}
