/*
 * Turns a model input spectrum into the output (MECO) spectrum one output bin at a time. It picks
 * a pure-tone or a broadband path by whether the input is a single tone. The broadband path
 * weights the linear input levels with one calibration row per output bin, sums them, converts the
 * sum to dB and adds the microphone linearity for that bin. The pure-tone path looks up a row by
 * tone frequency and adds the tone level. Both calibration tables and both spectrum definitions
 * are read lazily from the injected providers on first use and then kept for the life of the
 * instance. Changes to the microphone linearity input are re-raised as this stage's ModelChanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    public class FastLogMeanStage : IModelStage, IDependencyResolutionListener
    {
        /// <summary>
        /// The attribute marks this dependency as rebindable; OnDependenciesResolved subscribes to
        /// its ModelChanged.
        /// </summary>
        [NeedsDependency(Rebindable = true)]
        private IModelInputMicrophoneLinearity _microphoneLinearityMeasurement;

        [NeedsDependency]
        private IConstantSet _constantSet;

        [NeedsDependency]
        private IModelSpectrumProvider _modelSpectrumProvider;

        [NonSerialized] private SpectrumDefinition _inputSpectrumDefinition;
        [NonSerialized] private SpectrumDefinition _outputSpectrumDefinition;

        /// <summary>
        /// One row of weights per output bin, filled on the first broadband call and reset nowhere
        /// in this class.
        /// </summary>
        [NonSerialized] private List<double[]> _broadbandTransformation;
        /// <summary>
        /// Rows are indexed by tone bin (frequency / 100 - 1), each holding one value per output
        /// bin.
        /// </summary>
        [NonSerialized] private List<double[]> _puretoneTransformation;

        public FastLogMeanStage(ICategorizedLogger logger = null)
        {
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Re-raises each change with this stage as sender; every call adds another handler, and
        /// none is removed.
        /// </summary>
        public virtual void OnDependenciesResolved()
        {
            _microphoneLinearityMeasurement.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        protected virtual void FireModelChangedFromSubClasses(object sender, ModelChangedEventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }

        private SpectrumDefinition InputSpectrumDefinition => _inputSpectrumDefinition ??
                                                              (_inputSpectrumDefinition =
                                                                  _modelSpectrumProvider.GetInputSpectrumDefinition());

        private SpectrumDefinition OutputSpectrumDefinition => _outputSpectrumDefinition ??
                                                               (_outputSpectrumDefinition =
                                                                   _modelSpectrumProvider.GetMECOSpectrumDefinition());

        /// <summary>
        /// On first call builds the whole table, with row i taken from row i of the broadband
        /// constant matrix for every output frequency, so index must be below that count.
        /// </summary>
        private double[] GetBroadbandTransformation(int index)
        {
            if (_broadbandTransformation == null)
            {
                var spectrumSize = OutputSpectrumDefinition.Count;
                _broadbandTransformation = new List<double[]>(spectrumSize);
                var broadbandCalConstants = _constantSet.GetConstant<IInputMatrix>(ConstantTargets.Broadband);
                int broadbandTransformationIndex = 0;
                var frequencyCount = OutputSpectrumDefinition.Frequencies.Count();
                for (var i = 0; i < frequencyCount; i++)
                {
                    _broadbandTransformation.Add(broadbandCalConstants[broadbandTransformationIndex].ToArray());
                    broadbandTransformationIndex++;
                }
            }
            return _broadbandTransformation[index];
        }

        /// <summary>
        /// On first call builds one row per bin of the input definition from the pure-tone matrix;
        /// index comes from Puretone and must be below that Count.
        /// </summary>
        private double[] GetPureToneTransformation(int index)
        {
            if (_puretoneTransformation == null)
            {
                var inputSize = InputSpectrumDefinition.Count;
                _puretoneTransformation = new List<double[]>(inputSize);
                var puretoneCalConstants = _constantSet.GetConstant<IInputMatrix>(ConstantTargets.Puretone);
                for (var i = 0; i < inputSize; i++)
                {
                    _puretoneTransformation.Add(puretoneCalConstants[i].ToArray());
                }
            }
            return _puretoneTransformation[index];
        }

        /// <summary>
        /// Returns the dB level for output bin index: linear input levels times row weights,
        /// summed, then 10·log10 of the magnitude plus the microphone linearity at the same index.
        /// Example: a sum of 1000 gives 30 dB, and a linearity of 0.5 makes it 30.5.
        /// </summary>
        private double Broadband(int index, Spectrum inputValues, SpectrumDefinition inputDefinition)
        {
            var transformation = GetBroadbandTransformation(index);
            // When the input has a different bin count, the row is read as a spectrum on the model
            // input definition and adapted onto the caller's definition, so the loop below pairs
            // matching bins.
            if (inputValues.Count != transformation.Length)
                transformation =
                    new Spectrum(transformation, InputSpectrumDefinition).AdaptTo(inputDefinition).ValuesList.ToArray();
            double sum = 0;
            for (var i = 0; i < inputValues.Count; i++)
                sum += inputValues.GetLevel(i) * transformation[i];
            // The tiny positive offset keeps a zero sum from producing log10(0), which is negative
            // infinity; Abs keeps a negative weighted sum from producing NaN.
            return 10 * Math.Log10(Math.Abs(sum + 2.2250738585072014e-308)) +
                   _microphoneLinearityMeasurement.CalMicrophoneLinearity[index];
        }

        /// <summary>
        /// Only the first tone is used. Frequency is divided as an integer, so 1000 Hz and 1050 Hz
        /// both map to row 9. The result is that row's value for output bin i added to the tone
        /// level in dB.
        /// </summary>
        private double Puretone(int i, Spectrum input)
        {
            var tone = input.Tones.First();
            var index = tone.Frequency / 100 - 1;
            return GetPureToneTransformation(index)[i] + tone.Level;
        }

        /// <summary>
        /// The single-tone check gives the same path for every output bin of one call.
        /// </summary>
        public virtual Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            var outputSize = OutputSpectrumDefinition.Count;
            var output = new double[outputSize];
            var inputDefinition = input.Definition;
            for (var i = 0; i < outputSize; i++)
            {
                output[i] = input.IsSingleTone ? Puretone(i, input) : Broadband(i, input, inputDefinition);
            }
            return new Spectrum(output, OutputSpectrumDefinition);
        }

        /// <summary>
        /// Reports the currently bound microphone linearity under the key MicLinearityMeasurement.
        /// </summary>
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var result = new DigitalInstrumentValues();
            ParameterIdentifier micLinearityMeasurementKey = "MicLinearityMeasurement";
            result[micLinearityMeasurementKey] = _microphoneLinearityMeasurement.CalMicrophoneLinearity;
            return result;
        }

        public ModelStageType ModelStageType => ModelStageType.PdspMix;

        /// <summary>
        /// The new stage shares the same dependency instances but none of the cached tables or
        /// definitions, which it rebuilds on first use.
        /// </summary>
        public FastLogMeanStage Clone(FirmwareInputPowerStage inputPowerStage)
        {
            return new FastLogMeanStage
            {
                _microphoneLinearityMeasurement = _microphoneLinearityMeasurement,
                _constantSet = _constantSet,
                _modelSpectrumProvider = _modelSpectrumProvider
            };
        }
    }
}
