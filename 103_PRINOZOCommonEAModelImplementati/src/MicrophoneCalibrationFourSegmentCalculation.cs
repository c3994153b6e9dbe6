using System;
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
    /// Models the calibration of a microphone. It applies an offset of about +1.1163 dB comanded to correspond the level returned by the previously 
    /// used iterative MICCAL firmware inside which was based on spectral leakage to the new cal firmware which is directly based on the spectral energy 
    /// hence does not require any run-time dependent correction. The difference is due to the difference in the filter windows shape which was somewhat 
    /// broader before. Furthermore, the analog microphone output level is returned instead of the digital response of the shifted level detector in the 
    /// WOLA which was applied within the above legacy iterative cal firmware. Note: It also applies a 0dB adjustment to the microphone input.
    /// </summary>
    /// <seealso cref="T:PRINOZO.Common.EAModel.Inputs.AppInputs.IMicrophoneCalibration" />
    public class MicrophoneCalibrationFourSegmentCalculation : IModelCalculation
    {
        // Parameters
        private const double MicrophoneCalibrationOutput = - 25; // dBFS, new WOLA Outof 4 seg model
        /// <summary>
        /// This correction is added after normalisation, so a detector level of exactly -25 dBFS
        /// yields +1.1163 dB rather than 0.
        /// </summary>
        private const double WolaFilterToMecoFilterCorrection = 1.1163; // dB

        /// <summary>
        /// The input level that is passed in to the microphone calibration.  This value is in dB for a diffuse field whitnoise, however because
        /// we have already applied the reverse effect of the diffuse field calibration (85dB), at the 1kHz tone (which corrects back to -25dB expected input)
        /// this means that effectively we are always using a 0dB input to the microphone that is calibrated here.
        /// 
        /// This allows us to use the same ProcessTowardseEar for both calib and bilat.  The output of the microphone stage 
        /// is independent of the input level anyway.
        /// </summary>
        private static readonly IReadOnlyList<double> MicrophoneCalibrationInputLevel = new[] { 85.0 };
        /// <summary>
        /// This calculation uses an 1100 Hz bin rather than the 1000 Hz bin used by
        /// MicrophoneCalibrationCalculation.
        /// </summary>
        private static readonly SpectrumDefinition InputDefinition = new SpectrumDefinition(new[] { 1100 });
        
        // Dependencies 
        [NeedsDependency]
        private IModelStageCollection _fullModel;
        /// <summary>
        /// Only the microphone stage is replaced here. The power and log-mean stages of the full
        /// model are kept.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IModelStage _newMicStage;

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
                    // The submodel is built lazily because _fullModel is only available after
                    // dependency injection.
                    _calculation = _fullModel.SubModel(ModelStageType.Wola, ModelStageType.FirmwareInputLevelsDetector).Replace(_newMicStage);
                    // Submodel changes are re-raised so that cached calibration users can react.
                    _calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);  // Basically a bit of a hack, this need not exist when calib procedural is removed.
                }
                return _calculation;
            }
        }

        #region Model calculation interface (IModelCalculation)

        /// <summary>
        /// The zero calibration adjustment keeps the microphone stage free of any existing
        /// calibration.
        /// </summary>
        public MicrophoneCalibrationFourSegmentCalculation()
        {
            var logger = DiscardCategorizedLogger.Common;
            _newMicStage = new MicrophoneOutputLevelStage(logger, new ZeroMicrophoneCalibrationAdjustment(), true, false);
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
            // The input argument is ignored. The fixed 85 dB, 1100 Hz spectrum is always used.
            Spectrum digitalOutput = Calculation.ProcessTowardsEar(
                new Spectrum(MicrophoneCalibrationInputLevel, InputDefinition), modelInputSource, ref intermediateModelData);
            
            // Normalise to the value expected and apply correction to compensate WOLA Microphone spectral window powerfullness leakage
            digitalOutput = new Spectrum(
                new[] { digitalOutput.Tones.Max(t => t.Level) - MicrophoneCalibrationOutput + WolaFilterToMecoFilterCorrection}, InputDefinition);

            // This returns a one-tone spectrum. For example, a detector maximum of -26 dBFS gives
            // -26 + 25 + 1.1163 = 0.1163 dB.
            return digitalOutput;
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            DigitalInstrumentValues modelValues = new DigitalInstrumentValues();

            modelValues.AddRange(_newMicStage.GetCurrentModelInputs());
            modelValues.AddRange(Calculation.GetCurrentModelInputs());

            return modelValues;
        }

        #endregion Model calculation interface (IModelCalculation)
    }
}
