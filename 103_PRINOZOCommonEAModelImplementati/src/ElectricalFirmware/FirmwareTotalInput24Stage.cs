using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    /// <summary>
    /// Class for performing the FirmwareTotalInput stage of signal processing to align the leveldB values to match the final model leveldB ASIC values.
    /// </summary>
    public class FirmwareTotalInput24Stage : IModelStage, ICareAboutPuretoneHistory, IDependencyResolutionListener
    {
        #region Needy proeprties

        /// <summary>
        /// Readonly but filled by the dependency framework; it stays null if the stage is used
        /// before resolution.
        /// </summary>
        [NeedsDependency]private readonly IConstantSet _constantSet;
        [NeedsDependency] private readonly IModelInputMeco _presetBasedMeco;
        [NeedsDependency(Required = false, Rebindable = true)] private IModelInputMecoStreaming _streamingMeco;

        #endregion

        #region Private Fields

        Dictionary<MecoModelInputSource, IModelInputMecoPreset> _modelInputDictionary;
        private IReadOnlyList<double> _totalLevelMatrix;

        #endregion

        #region Events

        /// <summary>
        /// Raised when model is changed
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion

        #region Construction
        /// <summary>
        /// Propogate changes from models to external classes.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // Re-raises preset changes as this stage's own, with this stage as sender. Calling
            // resolution twice would subscribe twice.
            _presetBasedMeco.ModelChanged += (sender, args) => { ModelChanged?.Invoke(this, args); };

            _modelInputDictionary = _presetBasedMeco.MecoPresets.ToDictionary();

            if (_streamingMeco?.StreamingMecoInputs != null)
            {
                // Add throws if a preset already uses the streaming source key.
                _modelInputDictionary.Add(_streamingMeco.StreamingMecoInputs.ModelInputSource, _streamingMeco.StreamingMecoInputs);
                _streamingMeco.StreamingMecoInputs.ModelChanged += (sender, args) => { ModelChanged?.Invoke(this, args); };
            }
        }


        /// <summary>
        /// Constructs a FirmwareTotalInput filter type object.
        /// </summary>
        /// <param name="logger">CategorizedLogger to send message to.</param>
        public FirmwareTotalInput24Stage(Logging.ICategorizedLogger logger = null)
        {
        }

        private double[] _firmwareInputLeveldBfsRaw = new double[0];
        private double[] _firmwareInputLeveldBfsRawOut = new double[0];
        #endregion

        #region DORMEREX
        /// <summary>
        /// Calculate broadband input processing.
        /// </summary>
        private double Broadband(Spectrum input, MecoModelInputSource modelInputSource = MecoModelInputSource.Global)
        {
            // The indexer throws KeyNotFoundException for an unknown source before this null check
            // is reached.
            if (_modelInputDictionary[modelInputSource] == null)
            {
                throw new InvalidOperationException("FirmwareTotalInputStage.IModelInputMecoFourSegment dependency has not been resolved before calling the Model.");
            }

            //calculate per F.6 only if wideband OCL is enabled.
            if (!_modelInputDictionary[modelInputSource].IsWideBandOclEnabled)
            {
                // A zero total level means "not calculated" when wideband OCL is off, rather than
                // a measured 0 dBFS.
                return 0.0;
            }
            
            // The 3 dB is added only in the broadband path; the pure-tone path returns the base
            // value.
            return TotalLevelBaseCalculation(input.ValuesList) + 3.0;
        }

        /// <summary>
        /// Calculate pure tone input processing.
        /// </summary>
        private double PureTone(Spectrum input)
        {
            var localList = input.Levels.ToArray();

            // A single tone is placed into a full Broadband100 grid with every other band at
            // -108.75, so it lines up with the total level matrix.
            if (input.Count == 1)
            {
                var freqFactor = input.Tones.First().Level;
                var specDef = SpectrumDefinition.Broadband100;
                var index = specDef.IndexForFrequency(input.Definition[0]);
                // Returns a shared reused buffer that is reset on every call, so the result must
                // not be kept across calls.
                localList = FirmwareInputLeveldBfsRaw(specDef);
                localList[index] = freqFactor;
            }

            return TotalLevelBaseCalculation(localList);
        }

        private double[] FirmwareInputLeveldBfsRaw(SpectrumDefinition inputDefinition)
        {
            if (_firmwareInputLeveldBfsRaw.Length != inputDefinition.Count)
            {
                // Rebuilt only when the band count changes; otherwise the fill array is reused.
                _firmwareInputLeveldBfsRaw =
                    Enumerable.Repeat<double>(-108.75, inputDefinition.Count).ToArray();
                _firmwareInputLeveldBfsRawOut = new double[inputDefinition.Count];
            }

            _firmwareInputLeveldBfsRaw.CopyTo(_firmwareInputLeveldBfsRawOut, 0);
            return _firmwareInputLeveldBfsRawOut;
        }

        /// <summary>
        /// Performs calculation for Total input processing.
        /// </summary>
        private double TotalLevelBaseCalculation(IReadOnlyList<double> inputValues)
        {
            var expandableList = new double[inputValues.Count];
            for (int i = 0; i < inputValues.Count; i++)
            {
                // Subtracts 6 dB and converts to linear power: -6 dB gives 10^(-1.2), about 0.063.
                expandableList[i] = Math.Pow(10.0, (inputValues[i] - 6.0) * 0.1);
            }

            // The dot product runs over the matrix length, so the input must have at least that
            // many values. A zero sum yields negative infinity.
            return Math.Log10(FirmwareTotalInputStage.DotProduct(TotalLevelMatrix, expandableList) / 256.0) * 10.0;
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Total level Matrix
        /// </summary>
        private IReadOnlyList<double> TotalLevelMatrix => _totalLevelMatrix ??= _constantSet.GetConstant<ITotalLevelMatrix>(ConstantTargets.TotalLevel).Values;
        #endregion

        #region IModel Interface
        /// <summary>
        /// Processes the input level towards the Ear.  In this case, we are filtering the applied input.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            var doPuretoneProcessing = intermediateModelData?.IsPuretoneInput ?? input.IsSingleTone;
            return ProcessTowardsEar(input, doPuretoneProcessing, modelInputSource, ref intermediateModelData);
        }

        /// <summary>
        /// Processes the input level towards the Ear.  This overrides the default broadband behavior on whether to have Puretone processing in back to calculation.
        /// </summary>
        /// <remarks>
        /// The doPuretoneProcessing is used to set how the FirmwareInput processing should be handled.
        /// </remarks>
        public Spectrum ProcessTowardsEar(Spectrum input, bool doPuretoneProcessing, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            double outputDbfs;
            if (doPuretoneProcessing)
            {
                outputDbfs = PureTone(input);
            }
            else
            {
                outputDbfs = Broadband(input, modelInputSource);
            }

            intermediateModelData = intermediateModelData ?? new IntermediateModelData(); 
            intermediateModelData.TotalInputLevel = outputDbfs;

            return input;
        }

        public DigitalInstrumentValues GetCurrentModelInputs() => new DigitalInstrumentValues();

        /// <summary>
        /// Get Model Stage Type
        /// </summary>
        public ModelStageType ModelStageType => ModelStageType.FirmwareTotalInput;
        #endregion
    }
}
