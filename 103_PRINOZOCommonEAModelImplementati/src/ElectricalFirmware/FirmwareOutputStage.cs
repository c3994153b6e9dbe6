using System;
using System.Linq;
using System.Numerics;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    /// <summary>
    /// Class for performing the Firmware Output stage of signal processing to align the leveldB values to match the final model leveldB ASIC values.
    /// </summary>
    public class FirmwareOutputStage : IModelStage, ICareAboutPuretoneHistory
    {
        /// <summary>
        /// Set only through dependency injection; the lazy matrix and spectrum properties read it
        /// on first use, so calling ProcessTowardsEar before injection fails there.
        /// </summary>
        [NeedsDependency] private IConstantSet _constantSet;
        [NeedsDependency] private IModelSpectrumProvider _modelSpectrumProvider;
        private bool _isSseInitialized;
        private readonly ICategorizedLogger _log;
        private SpectrumDefinition _spectrumDefinition;
        /// <summary>
        /// Bound input stage whose BroadbandResult and PuretoneResult must already hold values for
        /// the current input before this stage runs.
        /// </summary>
        private readonly FirmwareInputPowerStage _firmwareInputPower;
        private IOutputMatrix _outputMatrixPuretone;
        private IOutputMatrix _outputMatrixBroadband;

        #region Constructors

        /// <summary>
        /// Constructs a Firmware Output filter type object.
        /// </summary>
        /// <param name="boundInput">FirmwareInputPowerStage or an <see langword="object"/> that inherits from it.</param>
        /// <param name="logger">CategorizedLogger to send message to.</param>
        /// <exception cref="ArgumentNullException">This exception is thrown when <paramref name="boundInput"/> is <see langword="null"/>.</exception>
        public FirmwareOutputStage(FirmwareInputPowerStage boundInput, ICategorizedLogger logger = null)
        {
            if (boundInput == null)
            {
                throw new ArgumentNullException(nameof(boundInput), "Firmware Input Power Stage must not be null.");
            }

            _log = logger ?? DiscardCategorizedLogger.Common;
            _firmwareInputPower = boundInput;
        }

        #endregion

        #region IModel Implementation
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Provides a simple way for derived classes to indicate that their model has changed, irrespective of what caused that change.
        /// </summary>
        /// <param name="sender">The model indicating that a change has occurred.</param>
        /// <param name="e">Defines the nature of the change.</param>
        protected virtual void FireModelChangedFromSubClasses(object sender, ModelChangedEventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Processes the input level towards the Ear.  In this case, we are filtering the applied input.
        /// </summary>
        public virtual Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // An explicit pure-tone flag in the intermediate data wins; input.IsSingleTone is used
            // only when no intermediate data is passed.
            var doPuretoneProcessing = intermediateModelData?.IsPuretoneInput ?? input.IsSingleTone;
            return ProcessTowardsEar(input, doPuretoneProcessing, modelInputSource, ref intermediateModelData);
        }

        /// <summary>
        /// Processes the input level towards the Ear.  In this case, we are filtering the applied input.
        /// </summary>
        /// <remarks>
        /// The doPuretoneProcessing is used to set how the firmware output processing should be handled.
        /// </remarks>
        public Spectrum ProcessTowardsEar(Spectrum input, bool doPuretoneProcessing, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            return doPuretoneProcessing
                ? Puretone(input.ValuesList.ToArray(), modelInputSource)
                : Broadband(input);
        }

        /// <summary>
        /// Calculation should be broadband
        /// </summary>
        private Spectrum Broadband(Spectrum input)
        {
            var inputData = input.ValuesList.ToArray();
            var firmwareInputData = _firmwareInputPower.BroadbandResult.ValuesList.ToArray();
            // Sized from the model input spectrum definition, not from the input, so the input and
            // the bound broadband result must hold at least that many values.
            var result = new double[SpectrumDefinition.Count];

            for (var i = 0; i < SpectrumDefinition.Count; i++)
            {
                for (var j = 0; j < SpectrumDefinition.Count; j++)
                {
                    // Each matrix term is squared and weighted by the linear input power in band
                    // j, which sums power contributions rather than amplitudes.
                    var dotProductResult = BroadbandOutputMatrix.DotProduct(i, j, inputData);
                    result[i] += dotProductResult * dotProductResult * firmwareInputData[j];
                }

                // The tiny offset, the smallest normal double, keeps Log10 off zero when every
                // contribution is zero, giving about -3076 dB instead of negative infinity.
                result[i] = (10.0 * Math.Log10(Math.Abs(result[i] + 2.2250738585072014E-308)));
            }

            return new Spectrum(result, SpectrumDefinition);
        }

        private Spectrum Puretone(double[] input, MecoModelInputSource modelInputSource = MecoModelInputSource.Global)
        {
            var inputData = _firmwareInputPower.PuretoneResult;

            // filter incoming so we don't repeat changes to audiogram gain when puretone sweeps reset
            var filteredInput = ExtendModelCalculationForTones.ProcessAwayFromEar(_firmwareInputPower, inputData, modelInputSource);

            // Maps the tone frequency to a matrix row on a 100 Hz grid: 100 Hz gives row 0 and
            // 1000 Hz gives row 9. Integer division drops any remainder, so 150 Hz also gives row
            // 0.
            var matrixPosition = inputData.Frequency / 100 - 1;
            // A dot product of zero or less yields negative infinity or NaN here, because no
            // offset is added as in the broadband path.
            var outputLines = new[] { filteredInput.Level + (10.0 * Math.Log10(PuretoneOutputMatrix.DotProduct(matrixPosition, 0, input))) };

            // The output holds one line, at the bound stage's tone frequency rather than the
            // input's frequency.
            return new Spectrum(outputLines, new SpectrumDefinition(new[] { inputData.Frequency }));
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Puretone Level Matrix
        /// </summary>
        private IOutputMatrix PuretoneOutputMatrix => _outputMatrixPuretone ??= _constantSet.GetConstant<IOutputMatrix>(ConstantTargets.Puretone);

        /// <summary>
        /// Broadband Level Matrix
        /// </summary>
        private IOutputMatrix BroadbandOutputMatrix => _outputMatrixBroadband ??= _constantSet.GetConstant<IOutputMatrix>(ConstantTargets.Broadband);

        /// <summary>
        /// Spectrum Definition
        /// </summary>
        private SpectrumDefinition SpectrumDefinition => _spectrumDefinition ??= _modelSpectrumProvider.GetInputSpectrumDefinition();

#endregion

        /// <summary>
        /// Duplicates the class instance.
        /// </summary>
        public FirmwareOutputStage Clone(FirmwareInputPowerStage boundInput) => new FirmwareOutputStage(boundInput, _log)
        {
            _constantSet = _constantSet,
            _isSseInitialized = _isSseInitialized,
            _modelSpectrumProvider = _modelSpectrumProvider,
        };

        /// <summary>
        /// Always returns an empty value set, because this stage adds no instrument inputs of its
        /// own.
        /// </summary>
        public DigitalInstrumentValues GetCurrentModelInputs() => new DigitalInstrumentValues();

        /// <summary>
        /// Get Model Stage Type
        /// </summary>        
        public ModelStageType ModelStageType => ModelStageType.FirmwareOutput;
    }
}
