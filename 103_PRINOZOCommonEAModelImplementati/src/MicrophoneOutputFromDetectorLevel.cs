using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Adjusts the value passed to firmware level detector in a way that will produce the required detector output.
    /// This method is iterative and will perform up to ten iterations to attempt to match the output of this stage to the
    /// required output level within a tolerance of 0.01dB.
    /// It is intended to be called from the microphone output test procedure which will provide the required building block 
    /// inputs to produce the required (input) detector level. Internally it uses the microphone calibration model
    /// </summary>
    public class MicrophoneOutputFromDetectorLevel : IModelCalculation, IDependencyResolutionListener
    {
        // Settings
        private const double LcMaxMismatch = 0.01;
        /// <summary>
        /// The loop condition increments after comparing, so the body runs at most 11 times.
        /// </summary>
        private const uint LcMaxUpdate = 10;

        // Dependencies
        [NeedsDependency(Rebindable = true)]
        private IMicrophoneCalibration _microphoneCalibration;
        [NeedsDependency]
        private IModelSpectrumProvider _modelSpectrumProvider;
        [NeedsDependency]
        private IDetectorLevelsModelCalculation _detectorLevelsModelCalculation;
        [NeedsDependency]
        private IModelStageCollection _fullModel;

        // Fields
        private IModelCalculation _firmwareInputStage;
        private SpectrumDefinition _calculationDefinition;

        #region IModelCalculation properties and event handling

        /// <summary>
        /// Raised when a change is made to any of my underlying model inputs or calculations which affects my results
        /// </summary>
        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion IModelCalculation properties and event handling

        #region Construction and dependency resolution

        public void OnDependenciesResolved()
        {
            // _microphoneCalibration is rebindable, so this handler is attached to whichever
            // instance is bound at resolution time.
            _microphoneCalibration.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            _detectorLevelsModelCalculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        #endregion Construction and dependency resolution

        #region Internal calculations

        private IModelCalculation FirmwareInputStage
        {
            get
            {
                if (_firmwareInputStage == null)
                {
                    // The stage is fetched lazily because _fullModel is only injected after
                    // construction.
                    _firmwareInputStage = _fullModel.GetStage(ModelStageType.FirmwareInputLevelsDetectorGainAdjustment);
                    _firmwareInputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _firmwareInputStage;
            }
        }

        private SpectrumDefinition CalculationDefinition
        {
            get
            {
                if (_calculationDefinition == null)
                {
                    // This is cached on first use, so later changes to the provider's definition
                    // are not picked up.
                    _calculationDefinition = _modelSpectrumProvider.GetInputSpectrumDefinition();
                }
                return _calculationDefinition;
            }
        }

        #endregion Internal calculations

        /// <summary>
        /// This sums the bins as power and returns the total in dB. For example, two bins at 0 dB
        /// give 10·log10(2) ≈ 3.01 dB.
        /// </summary>
        private static double TotalEnergy(Spectrum detectorLevel)
        {
            var sum = 0.0;
            for (var i = 0; i < detectorLevel.Count; i++)
            {
                sum += Math.Pow(10, detectorLevel.GetLevel(i) * 0.1);
            }
            // The smallest normal double is added so that an all-silent or empty spectrum gives a
            // very large negative value instead of negative infinity.
            return 10 * Math.Log10(sum + 2.2250738585072014e-308);
        }

        #region Model calculation interface (IModelCalculation)

        /// <summary>
        /// Calculates the microphone output (E1 input) given the level detector input values (in dB).  Switch4 is assumed to be on path 1.
        /// </summary>
        /// <param name="input">Spectrum in dBFS for the input to the detector</param>
        /// <param name="modelInputSource">Input source for spectrum and attributes</param>
        /// <param name="intermediateModelData">Model intermediate values</param>
        /// <returns>Spectrum with required adjusted detector input values</returns>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // backup input spectrum definition
            var firmwareInputSpectrum = new Spectrum(CalculationDefinition);

            // null input from firmware gain stage (note this assumes GT setting through the AGC at this stage which is currently the only method of using this class)
            var firmwareGain = FirmwareInputStage.ProcessTowardsEar(firmwareInputSpectrum, modelInputSource, ref intermediateModelData);

            // initial condition
            var levelOnDetector = input.AdaptWithInterpolation(_modelSpectrumProvider.GetInputSpectrumDefinition(), InterpolationAlgorithm.Linear);
            // Subtracting the firmware gain turns the desired detector level into the starting
            // input estimate.
            var inputError = levelOnDetector - firmwareGain;
            // The target is the total energy of the unadapted input.
            var modelOutputEnergyLevel = TotalEnergy(input);

            // any number of iterations
            double fBusyMismatch;
            uint iniMcgGain = 0;
            do
            {
                // The detector energy is negated so that adding the target gives the mismatch.
                // Each pass adds this mismatch to every bin of the estimate.
                var dMcgDetEnergyLevel = -TotalEnergy(_detectorLevelsModelCalculation.ProcessTowardsEar(inputError, modelInputSource, ref intermediateModelData));
                fBusyMismatch = dMcgDetEnergyLevel + modelOutputEnergyLevel;
                inputError = inputError + fBusyMismatch;
            } while ((iniMcgGain++ < LcMaxUpdate) && (Math.Abs(fBusyMismatch) > LcMaxMismatch));

            // return
            return inputError;
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var modelValues = new DigitalInstrumentValues();

            modelValues.AddRange(FirmwareInputStage.GetCurrentModelInputs());
            modelValues.AddRange(_detectorLevelsModelCalculation.GetCurrentModelInputs());

            return modelValues;
        }

        #endregion Model calculation interface (IModelCalculation)
    }
}
