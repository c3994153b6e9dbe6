using System;
using System.Numerics;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    /// <summary>
    /// Class for performing the Wideband Firmware Output stage of signal processing to align the leveldB and specCompDynamic values to match the wideband model leveldB ASIC values.
    /// </summary>
    public class FirmwareOutputWidebandStage : IModelStage, ICareAboutPuretoneHistory
    {
        [NeedsDependency] private IConstantSet _constantSet;

        private readonly ICategorizedLogger _log;
        private SpectrumDefinition _outputSpectrumDefinition;
        private IInputMatrix<Complex[]> _outputTransformationMatrix;

        #region Construction

        /// <summary>
        /// Constructs a Wideband Firmware Output stage.
        /// </summary>
        /// <param name="logger">CategorizedLogger to send message to.</param>
        /// <exception cref="ArgumentNullException">This exception is thrown when <paramref name="outputSpectrumDefinition"/> is <see langword="null"/>.</exception>
        public FirmwareOutputWidebandStage(SpectrumDefinition outputSpectrumDefinition, ICategorizedLogger logger = null)
        {
            _log = logger ?? DiscardCategorizedLogger.Common;
            // The output definition fixes the output length, whatever the input length is.
            _outputSpectrumDefinition = outputSpectrumDefinition.ThrowIfNull(nameof(outputSpectrumDefinition));
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Input Matrix
        /// </summary>
        private IInputMatrix<Complex[]> OutputTransformationMatrix => _outputTransformationMatrix ??= _constantSet.GetConstant<IInputMatrix<Complex[]>>(ConstantTargets.Broadband);

        #endregion

        #region IModelStage Implementation

        /// <summary>
        /// Raised when model is changed
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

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
        /// The doPuretoneProcessing is used to set how the firmware output processing should be handled.
        /// </remarks>
        public Spectrum ProcessTowardsEar(Spectrum input, bool doPuretoneProcessing, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            var count = input.Definition.Count;
            var complexOutput = new Complex[_outputSpectrumDefinition.Count];
            var calMatrix = OutputTransformationMatrix;
            // Throws when intermediateModelData is null, even though the overload above accepts
            // null.
            var localData = intermediateModelData.FirmwareInputPowerStageInput;
            for (var i = 0; i < count; i++)
            {
                // Converts a dB level to linear amplitude: 20 dB gives 10 and 0 dB gives 1.
                var num = Math.Pow(10.0, input.GetLevel(i) * 0.05);
                var complexMatrix = calMatrix[i];
                // Bounded by the count of the intermediate spectrum, so every matrix row and the
                // output array must hold at least that many entries.
                for (var x = 0; x < localData.Count; x++)
                {
                    complexOutput[x] += num * complexMatrix[x];
                }
            }

            var doubles = new double[complexOutput.Length];

            for (var i = 0; i < doubles.Length; i++)
            {
                // A zero magnitude yields negative infinity. The intermediate level is added in
                // dB, and doubles has the output length, so the intermediate spectrum must be at
                // least that long.
                doubles[i] = (20.0 * Math.Log10(complexOutput[i].Magnitude) + localData.GetLevel(i));
            }

            return new Spectrum(doubles, _outputSpectrumDefinition);
        }

        /// <summary>
        /// Duplicates the class instance.
        /// </summary>
        public FirmwareOutputWidebandStage Clone() => new FirmwareOutputWidebandStage(_outputSpectrumDefinition, _log)
        {
            _constantSet = _constantSet,
        };

        public DigitalInstrumentValues GetCurrentModelInputs() => new DigitalInstrumentValues();

        /// <summary>
        /// Get Model Stage Type
        /// </summary>        
        public ModelStageType ModelStageType => ModelStageType.FirmwareOutput;

        #endregion
    }
}
