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
    public class FirmwareTotalInputStage : IModelStage, ICareAboutPuretoneHistory, IDependencyResolutionListener
    {
        #region Needy proeprties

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
            _presetBasedMeco.ModelChanged += (sender, args) => { ModelChanged?.Invoke(this, args); };

            _modelInputDictionary = _presetBasedMeco.MecoPresets.ToDictionary();

            if (_streamingMeco?.StreamingMecoInputs != null)
            {
                _modelInputDictionary.Add(_streamingMeco.StreamingMecoInputs.ModelInputSource, _streamingMeco.StreamingMecoInputs);
                _streamingMeco.StreamingMecoInputs.ModelChanged += (sender, args) => { ModelChanged?.Invoke(this, args); };
            }
        }
        /// <summary>
        /// Constructs a FirmwareTotalInput filter type object.
        /// </summary>
        /// <param name="logger">CategorizedLogger to send message to.</param>
        public FirmwareTotalInputStage(Logging.ICategorizedLogger logger = null)
        {
        }

        private double[] _firmwareInputLeveldBfsRaw = new double[0];
        private double[] _firmwareInputLeveldBfsRawOut = new double[0];
        #endregion

        #region DORMEREX
        /// <summary>
        /// Calculate broadband input processing.
        /// </summary>
        private double Broadband(Spectrum input, MecoModelInputSource modelInputSource)
        {
            // Unlike the 24 variant, the Global source is rejected here for broadband input.
            if (modelInputSource == MecoModelInputSource.Global)
            {
                throw new InvalidOperationException("FirmwareTotalInputStage cannot accept a MecoModelInputSource value of Global when a broadband input is used.");
            }
            // An unknown source throws KeyNotFoundException from the indexer before this null
            // check.
            if (_modelInputDictionary[modelInputSource] == null)
            {
                throw new InvalidOperationException("FirmwareTotalInputStage.IModelInputMecoFourSegment dependency has not been resolved before calling the Model.");
            }

            //calculate per F.6 only if wideband OCL is enabled.
            if (!_modelInputDictionary[modelInputSource].IsWideBandOclEnabled)
            {
                // Zero marks the level as not calculated when wideband OCL is off.
                return 0.0;
            }

            return TotalLevelBaseCalculation(input.ValuesList) + 3.0;
        }


        /// <summary>
        /// Calculate pure tone input processing.
        /// </summary>
        private double PureTone(Spectrum input)
        {
            var localList = input.Levels.ToArray();

            // A single tone is expanded onto the Broadband100 grid, with the other bands filled at
            // -108.75.
            if (input.Count == 1)
            {
                var freqFactor = input.Tones.First().Level;
                var specDef = SpectrumDefinition.Broadband100;
                var index = specDef.IndexForFrequency(input.Definition[0]);
                // Shared buffer, overwritten on each call; the corrections below modify it in
                // place.
                localList = FirmwareInputLeveldBfsRaw(specDef);
                localList[index] = freqFactor;
            }

            // Fixed per-band corrections on the five lowest bands, applied in both the single-tone
            // and the multi-line case. The input therefore needs at least five values or this
            // throws.
            localList[0] += 2.6151;
            localList[1] += 2.5266;
            localList[2] += 2.0837;
            localList[3] += 1.0986;
            localList[4] += 0.2982;

            return TotalLevelBaseCalculation(localList);
        }

        private double[] FirmwareInputLeveldBfsRaw(SpectrumDefinition inputDefinition)
        {
            if (_firmwareInputLeveldBfsRaw.Length != inputDefinition.Count)
            {
                _firmwareInputLeveldBfsRaw =
                    Enumerable.Repeat<double>(-108.75, inputDefinition.Count).ToArray();
                _firmwareInputLeveldBfsRawOut = new double[inputDefinition.Count];
            }

            // Copying restores the fill values that the previous call's tone and corrections
            // overwrote.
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
                expandableList[i] = Math.Pow(10.0, (inputValues[i] - 6.0) * 0.1);
            }

            // Division by 256 scales the weighted power sum before conversion back to dB. A sum of
            // 256 gives 0 dB.
            return Math.Log10(DotProduct(TotalLevelMatrix, expandableList) / 256.0) * 10.0;
        }

        /// <summary>
        /// Iterates over the length of the first list only; the second list must be at least that
        /// long or the indexer throws.
        /// </summary>
        internal static double DotProduct(IReadOnlyList<double> firstValues, IReadOnlyList<double> secondValues)
        {
            var num = 0.0;
            var count = firstValues.Count;
            for (var index = 0; index < count; index++)
            {
                num += firstValues[index] * secondValues[index];
            }
            return num;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Total level Matrix
        /// </summary>
        private IReadOnlyList<double> TotalLevelMatrix => _totalLevelMatrix ??= _constantSet.GetConstant<ITotalLevelMatrix>(ConstantTargets.TotalLevel).Values;
        #endregion

        #region IModelStage Interface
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

            // Creates intermediate data when none was passed, so the total level always reaches
            // later stages through the ref argument.
            intermediateModelData = intermediateModelData ?? new IntermediateModelData(); 
            intermediateModelData.TotalInputLevel = outputDbfs;

            // The spectrum passes through unchanged; this stage's only output is TotalInputLevel.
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
