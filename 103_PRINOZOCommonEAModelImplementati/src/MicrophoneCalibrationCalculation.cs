using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.AcousticModel;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Models the calibration of a microphone.  It applies a 0dB adjustment to the microphone input
    /// </summary>
    /// <seealso cref="T:PRINOZO.Common.EAModel.Inputs.AppInputs.IMicrophoneCalibration" />
    public class MicrophoneCalibrationCalculation : IModelCalculation
    {
        // Parameters
        private const double CalibrationOutputFor1KHz = -25;

        /// <summary>
        /// The input level that is passed in to the microphone calibration.  This value is in dB for a diffuse field whitnoise, however because
        /// we have already applied the reverse effect of the diffuse field calibration (85dB), at the 1kHz tone (which corrects back to -25dB expected input)
        /// this means that effectively we are always using a 0dB input to the microphone that is calibrated here.
        /// 
        /// This allows us to use the same ProcessTowardseEar for both calib and bilat.  The output of the microphone stage 
        /// is independent of the input level anyway.
        /// </summary>
        private static readonly IReadOnlyList<double> CalibrationInputFor1KHz = new[] { 85.0 };
        /// <summary>
        /// There is a single 1 kHz bin to match the one-element input level.
        /// </summary>
        private static readonly SpectrumDefinition OneKHzDefinition = new SpectrumDefinition(new[] { 1000 });
        
        // Dependencies for replacement stages
        [SubMembersNeedDependencies]
        private readonly IModelStage _replacementMicStage;
        /// <summary>
        /// This stage has no dependency attribute, so nothing is injected into it.
        /// </summary>
        private readonly IModelStage _replacementPowerStage;
        [SubMembersNeedDependencies]
        private readonly IModelStage _replacementFastLogMeanStage;
        [NeedsDependency]
        private readonly IModelStageCollection _fullModel;

        // Fields
        private IModelCalculation _calculation;

        #region IModelCalculation properties and event handling

        /// <summary>
        /// Raised when a change is made to any of my underlying model inputs or calculations which affects my results
        /// </summary>
        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion IModelCalculation properties and event handling

        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // The three stages replace their counterparts in the
                    // Wola-to-FirmwareInputLevelsDetector submodel. Together they remove the ADC
                    // and firmware calibration effects described in ProcessTowardsEar.
                    IModelStage[] newStages = { _replacementMicStage, _replacementPowerStage, _replacementFastLogMeanStage } ;
                    // The submodel is built lazily because _fullModel is only available after
                    // dependency injection, not in the constructor.
                    _calculation = _fullModel.SubModel(ModelStageType.Wola, ModelStageType.FirmwareInputLevelsDetector).Replace(newStages);
                    // Without this re-raise, listeners would not see changes inside the replaced
                    // submodel.
                    _calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);  // Basically a bit of a hack, this need not exist when calib procedural is removed.
                }
                return _calculation;
            }
        }

        #region Model calculation interface (IModelCalculation)

        public MicrophoneCalibrationCalculation()
        {
            // Logging from the replacement stages is discarded.
            var logger = DiscardCategorizedLogger.Common;
            // A zero calibration adjustment means the microphone stage applies no prior
            // calibration, so the result is not circular.
            _replacementMicStage = new MicrophoneOutputLevelStage(logger, new ZeroMicrophoneCalibrationAdjustment(), true, false);
            _replacementPowerStage = new FirmwareInputPowerStage(logger);
            _replacementFastLogMeanStage = new FastLogMeanStage(logger);
        }
        
        /// <inheritdoc />
        /// <summary>
        /// Calculates the microphone calibration (digital) level based on an input level
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="modelInputSource">The model input source.</param>
        /// <param name="intermediateModelData">The intermediate model data.</param>
        /// <returns></returns>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // We replace the microphone stage with one that doesnt reference any ADC or firmware calibration - these are effecitvely all zero.
            // We then replace the power stage with one that doesnt use the firmware's ADC gain easter egg.
            // The FastLogMean stage is replaced because it has a dependeny on the power stage and also the ADC gain easter egg -
            // in either case the correct MftLogMeanConversionModel is used to provide the basis of the calibration
            // because its based on a level (as opposed to a MSE)

            // Pass in the dummy diffuse field calibration (85dB)
            var digitalOutput = Calculation.ProcessTowardsEar(
                new Spectrum(CalibrationInputFor1KHz, OneKHzDefinition), 
                modelInputSource, ref intermediateModelData);
            		
            // Normalise to the value expected
            digitalOutput = new Spectrum(
                new[] { digitalOutput.Tones.Max(t => t.Level) - CalibrationOutputFor1KHz }, 
                OneKHzDefinition);

            // The result is the largest tone level plus 25 dB. For example, a detector level of
            // -24 dBFS gives a calibration value of 1 dB, and exactly -25 dBFS gives 0.
            return digitalOutput;
        }
        
        /// <inheritdoc />
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            DigitalInstrumentValues modelValues = new DigitalInstrumentValues();

            // The replacement microphone stage is listed separately, alongside the values from the
            // submodel.
            modelValues.AddRange(_replacementMicStage.GetCurrentModelInputs());
            modelValues.AddRange(Calculation.GetCurrentModelInputs());

            return modelValues;
        }

        #endregion Model calculation interface (IModelCalculation)
    }
}
