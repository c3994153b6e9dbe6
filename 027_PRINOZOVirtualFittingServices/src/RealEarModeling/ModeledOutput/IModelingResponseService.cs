using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Services.Framework;
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// Responsible for all aspects realted to the modeled output for a hearing aid/activePair in a fitting.
    /// This will handle the following:
    /// 
    ///     1) Open ear targets vs HA responses
    ///     2) Applying Compression
    ///     3) Applying envelope adjustments
    ///     4) Applying modeled output level manipulations
    ///     5) Applying Compressor Response
    /// </summary>
    public interface IModelingResponseService : IStatelessVirtualFittingService
    {
        /// <summary>
        /// Get the modeled output's FittingSpectrums from the default model.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="inputLevels"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns></returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledResponse(
            int presetIndex,
            IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// Get the modeled output's FittingSpectrums from the specified model.
        /// </summary>
        /// <param name="modelInputSource"></param>
        /// <param name="inputLevels"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns></returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledResponse(
            MecoModelInputSource modelInputSource,
            IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// A Detailed Modeled Response includes the Modeled Fitting, as well as the gain,
        /// input stimulus, microphone location effect, soft levels etc.
        /// Before calculating the Modeled Response, there is calculations that occur for
        /// microphone location effect and soft levels that are applied to the input stimulus,
        /// and then taken off of the end result because the HA does not see these offsets.  
        /// However, if the client needs to have those calcs back for graphing purposes then
        /// it's necessary to immediately return those calculations before removing them from
        /// the Fitting Spectrum.  That's the difference.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="inputLevels"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns></returns>
        IReadOnlyDictionary<int, ISpectrumCalculation> GetDetailedModeledResponse(
            int presetIndex,
            IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// A Detailed Modeled Response includes the Modeled Fitting, as well as the gain,
        /// input stimulus, microphone location effect, soft levels etc.
        /// Before calculating the Modeled Response, there is calculations that occur for
        /// microphone location effect and soft levels that are applied to the input stimulus,
        /// and then taken off of the end result because the HA does not see these offsets.  
        /// However, if the client needs to have those calcs back for graphing purposes then
        /// it's necessary to immediately return those calculations before removing them from
        /// the Fitting Spectrum.  That's the difference.
        /// </summary>
        /// <param name="modelInputSource"></param>
        /// <param name="inputLevels"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns></returns>
        IReadOnlyDictionary<int, ISpectrumCalculation> GetDetailedModeledResponse(
            MecoModelInputSource modelInputSource,
            IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// Get the Modeled Fitting from the given input level and third octave band spectrum and the given preset index.
        /// Input level and input spectra is paired with one another meaning that if Input level is dictionary key Fitting
        /// spectrum will have the same value as the Input spectra with the same dictionary key.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="inputLevelAndThirdOctaveBandwidthSpectra"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns>
        /// Modeled Spectrum of Dictionary[InputLevelDb, Spectrum]
        /// </returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledResponse(
            int presetIndex,
            IReadOnlyDictionary<int, Spectrum> inputLevelAndThirdOctaveBandwidthSpectra,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// Get the Modeled Fitting from the given input level and third octave band spectrum and the given preset index.
        /// Input level and input spectra is paired with one another meaning that if Input level is dictionary key Fitting
        /// spectrum will have the same value as the Input spectra with the same dictionary key.
        /// </summary>
        /// <param name="modelInputSource"></param>
        /// <param name="inputLevelAndThirdOctaveBandwidthSpectra"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns>
        /// Modeled Spectrum of Dictionary[InputLevelDb, Spectrum]
        /// </returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledResponse(
            MecoModelInputSource modelInputSource,
            IReadOnlyDictionary<int, Spectrum> inputLevelAndThirdOctaveBandwidthSpectra,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// Get the Modeled input levels from the given preset index.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns>Modeled Spectrum of Dictionary[InputLevelDb, Spectrum]</returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledInputsResponse(
            int presetIndex,
            CouplerMode couplerMode, 
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// Get the Modeled input levels from the given coupler mode.
        /// </summary>
        /// <param name="modelInputSource"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="skipResponseSmoothing">
        /// Responses are smoothed after the response is calculated. Avoid smoothing to get correct results from GetDetailedModeledResponse()
        /// </param>
        /// <returns>Modeled Spectrum of Dictionary[InputLevelDb, Spectrum]</returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledInputsResponse(
            MecoModelInputSource modelInputSource,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool skipResponseSmoothing = false);

        /// <summary>
        /// Get a spectrum definition of the modeled response.
        /// </summary>
        SpectrumDefinition ModeledResponseSpectrumDefinition { get; }

        /// <summary>
        /// Event that is signaled when the model changes.
        /// </summary>
        event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Get the current modeled ouput settings.
        /// This will return Output/Gain/Slope data
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="couplerMode"></param>
        /// <param name="inputStimulusType"></param>
        /// <returns>Output/Gain/Slope data in the current coupler mode</returns>
        CurrentAcousticSettings GetCurrentAcousticSettings(
            int presetIndex, 
            CouplerMode couplerMode, 
            InputStimulusType inputStimulusType);

        /// <summary>
        /// Same as the preset-based overload, but reads from the given model input source.
        /// </summary>
        CurrentAcousticSettings GetCurrentAcousticSettings(
            MecoModelInputSource modelInputSource,
            CouplerMode couplerMode,
            InputStimulusType inputStimulusType);

        /// <summary>
        /// Should return a max stable gain spectrum with for the specified presetIndex and 
        /// an aided response between the specified minimum and maximum gain limits.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="inputLevel"></param>
        /// <param name="couplerMode"></param>
        /// <param name="levelUnit"></param>
        /// <param name="inputStimulusType"></param>
        /// <param name="limitedByMaxOutput"></param>
        /// <param name="productChannelIndexesToMove"></param>
        /// <returns></returns>
        SpectrumRange GetMinimumMaximumRange(
            int presetIndex,
            int inputLevel, 
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool limitedByMaxOutput = true,
            IReadOnlyList<int> productChannelIndexesToMove = null);

        /// <summary>
        /// Same as the preset-based overload, but reads from the given model input source. A null
        /// productChannelIndexesToMove keeps the default handling.
        /// </summary>
        SpectrumRange GetMinimumMaximumRange(
            MecoModelInputSource modelInputSource,
            int inputLevel,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType,
            bool limitedByMaxOutput = true,
            IReadOnlyList<int> productChannelIndexesToMove = null);

        /// <summary>
        /// An audiometer is like a speaker playing back a sound at some level for the given transducer.  Effectively
        /// what this is trying to get to is the LOWEST hearing threshold that can be represented by the audiometer.
        /// Negative values are bad (left over from days when thresholds 0-10db were being represented in half db steps),
        /// so zero is used.
        /// </summary>
        /// <returns>
        /// (spontaneous, standard) Audiometer Limits.
        /// item1 = spontaneous response
        /// item2 = MaximumAudiometerOutput  
        /// 
        /// Return 0dbHL spectrums for default env (headOn) for the default transducer.
        /// </returns>
        (AudiogramSpectrum spontaneous, AudiogramSpectrum standard) GetAudiometerLimitsHLdB();

        /// <summary>
        /// Get a valid FittingSpectrum from the modeled response.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <param name="couplerMode"></param>
        /// <param name="maxOutputLevel"></param>
        /// <param name="fittingFormula"></param>
        /// <returns></returns>
        FittingSpectrum GetMaxOutputFittingSpectrum(
            int presetIndex, 
            CouplerMode couplerMode, 
            int maxOutputLevel,
            FittingFormulaName fittingFormula
            );

        /// <summary>
        /// Same as the preset-based overload, but reads from the given model input source.
        /// </summary>
        FittingSpectrum GetMaxOutputFittingSpectrum(
            MecoModelInputSource modelInputSource,
            CouplerMode couplerMode,
            int maxOutputLevel,
            FittingFormulaName fittingFormula
            );

        /// <summary>
        /// Return the full on gain in real ear
        /// </summary>
        /// <param name="couplerMode"></param>
        /// <param name="waxGuardApplied"></param>
        /// <returns></returns>
        Spectrum GetFullOnGainResponse(CouplerMode couplerMode, bool waxGuardApplied = true);

        /// <summary>
        /// Allow suppression of model changed events when a user is adjusting a value such as Full on gain or MaxStableGain
        /// </summary>
        IModelChangedEventSuppressor ModelChangedEventSuppressor { get; }

        /// <summary>
        /// Maps a requested input level to one the preset's model accepts.
        /// </summary>
        int GetValidInputLevel(int inputLevel, int presetIndex);

        /// <summary>
        /// Same mapping as the preset-based overload, done against the given model input source.
        /// </summary>
        int GetValidInputLevel(int inputLevel, MecoModelInputSource modelInputSource);
    }
}
