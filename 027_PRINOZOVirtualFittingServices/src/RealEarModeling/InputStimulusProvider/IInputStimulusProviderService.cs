using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider
{
    /// <summary>
    /// Calculations of the input stimulus as implemented in SoundPrint 4.3.
    /// </summary>
    public interface IInputStimulusProviderService : IStatelessVirtualFittingService
    {
        /// <summary>
        /// Calculate the total input to a single band level and environment for an Acoustical stimulus (Pink and Speech).
        /// Input stimulus is defined as Physical Domain 1/3 octave band level of 
        /// the stimulus taking into account the directivity and diffraction 
        /// of the head/body at a reference distance of 1 m calculated using a third-octave 
        /// octave band by
        ///
        /// For a one third octave bandwidth the total input at a given environment and input level
        /// will simply follow this relationship.
        ///
        /// InputStimulus =
        ///      EnvironmentBands Split into Third Octave Bands
        ///                        +
        ///      Input Level One third octave band
        ///                        +
        ///      Soft level offset
        /// </summary>
        /// <param name="inputLevel">Input level in db</param>
        /// <param name="inputStimulusType"></param>
        /// <param name="bandwidth">
        /// One third octave band or Broad Band
        /// Broad Band will include a +4db offset on top of One third octave
        /// bandwidth stimulus level.
        /// </param>
        /// <param name="outputSpectrumDefinition"></param>
        /// <returns>
        /// 1/3 octave Band input level in reference to 1m that corresponds to the 
        /// given env. and input level.  This include the impact of the reference directivity of the head/body at 1 m.
        ///
        /// all spl values areused in hl conversion calculations.
        /// </returns>
        Spectrum GetAcousticInputStimulus(
            int inputLevel,
            InputStimulusType inputStimulusType,
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth=Bandwidth.ThirdOctave);

        /// <summary>
        /// Given a raw spectrum input stimulus and a preset index, create an interpolated stimulus along 
        /// with the applied on the fly offsets such as microphone location effect and soft levels. 
        /// </summary>
        /// <param name="inputLevel"></param>
        /// <param name="rawInputStimulus"> raw input stimulus should be unaltered from what is read in off disc. </param>
        /// <param name="presetIndex"></param>
        /// <param name="fittingFormula"></param>
        /// <returns></returns>
        Spectrum GetCustomInputStimulus(
            int inputLevel,
            Spectrum rawInputStimulus,
            int presetIndex,
            FittingFormulaName fittingFormula);

        /// <summary>
        /// Given a raw spectrum input stimulus and a environment provider, create an interpolated stimulus along 
        /// with the applied on the fly offsets such as microphone location effect and soft levels. 
        /// </summary>
        /// <param name="inputLevel"></param>
        /// <param name="rawInputStimulus"> raw input stimulus should be unaltered from what is read in off disc. </param>
        /// <param name="environment"></param>
        /// <param name="fittingFormula"></param>
        /// <returns></returns>
        Spectrum GetCustomInputStimulus(
            int inputLevel,
            Spectrum rawInputStimulus,
            EnvironmentName environment,
            FittingFormulaName fittingFormula);

        /// <summary>
        /// Calculate the total input to 1/3 octave BAND LEVEL and environment for an Acoustical stimulus (Pink and Speech).
        /// Input stimulus is defined as Physical Domain 1/3 octave band level of 
        /// the stimulus taking into account the directivity and diffraction 
        /// of the head/body at a reference distance of 1 m calculated using a third-octave 
        /// octave band by
        ///
        /// For a one third octave bandwidth the total input at a given environment and input level
        /// will simply follow this relationship.
        ///
        /// InputStimulus =
        ///      EnvironmentBands Split into Third Octave Bands
        ///                        +
        ///      Input Level One third octave band
        ///                        +
        ///      Soft level offset
        ///      
        /// </summary>
        /// <param name="inputLevels"> List of integers for the input levels for which to get the input stimuli </param>
        /// <param name="inputStimulusType"></param>
        /// <param name="presetIndex"></param>
        /// <param name="fittingFormula">
        /// </param>
        /// <returns>
        /// 1/3 octave Band input level in reference to 1m that corresponds to the 
        /// given env., gain, and input level.
        /// This include the impact of the reference diretiviety of the head/body at 1 m.
        /// This will return Dictionary[InputLevelInDb]ThirdOctaveBandSpectrum
        ///
        /// all spl values areused in hl conversion calculations.
        /// </returns>
        IReadOnlyDictionary<int, Spectrum> GetThirdOctaveBandwidthInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            int presetIndex,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            bool applyLevelOffsets = true,
            EnvironmentName environmentOverride = null);

        /// <summary>
        /// Adds an explicit choice of whether the microphone location effect goes into the input.
        /// Overload resolution depends on the position of the bool arguments, so check which
        /// overload a call binds to.
        /// </summary>
        IReadOnlyDictionary<int, Spectrum> GetThirdOctaveBandwidthInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            int presetIndex,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            bool includeMicrophoneLocationEffectInInput,
            bool applyLevelOffsets = true,
            EnvironmentName environmentOverride = null);

        /// <summary>
        /// Takes an environment directly instead of a preset index.
        /// </summary>
        IReadOnlyDictionary<int, Spectrum> GetThirdOctaveBandwidthInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            EnvironmentName environment,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            bool includeMicrophoneLocationEffectInInput,
            bool applyLevelOffsets = true);

        /// <summary>
        /// Calculate the total input to a 1/3 Octave Band Level or BroadBand level and environment for an Acoustical stimulus (Pink and Speech).
        /// Input stimulus is defined as Physical Domain 1/3 octave band level of 
        /// the stimulus taking into account the directivity and diffraction 
        /// of the head/body at a reference distance of 1 m calculated using a third-octave 
        /// octave band by
        ///
        /// InputStimulus =
        /// EnvironmentBands Split into Third Octave Bands
        ///                 +
        ///      Input Level One third octave band
        ///                 +
        ///      Soft level offset
        ///      
        /// For a broad band input, input stimulus calculation is following this relationship.
        ///
        /// InputStimulus =
        /// 10 * log10(
        ///     SUM(
        ///     10^( ( EnvironmentBands + inputLevel_3rdOctave + SoftLevelOffset ) / 10 )
        ///     )
        /// )
        ///
        /// </summary>
        /// <param name="inputLevels">
        /// List of integers for the input levels for which to get the input stimuli 
        /// </param>
        /// <param name="inputStimulusType"></param>
        /// <param name="presetIndex"></param>
        /// <param name="bandwidth">  Shoud be 1/3octave, 4db BroadBand or 23dB BRoadBand </param>
        /// <param name="fittingFormula"></param>
        /// <param name="includeMicrophoneLocationEffect"></param>
        /// <returns>
        /// 1/3 octave Band input level in reference to 1m that corresponds to the 
        /// given env. and input level. This include the impact of the reference diretiviety of the head/body at 1 m.
        /// BroadBand level.
        /// This will return Dictionary[InputLevelInDb]Spectrum
        /// all spl values used in hl conversion calculations.
        /// </returns>
        IReadOnlyDictionary<int, Spectrum> GetInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            int presetIndex,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth,
            bool includeMicrophoneLocationEffectInInput,
            bool skipInputLevelFiltering = false);

        /// <summary>
        /// Takes an environment directly instead of a preset index. Otherwise it behaves like the
        /// preset-based GetInputStimulus.
        /// </summary>
        IReadOnlyDictionary<int, Spectrum> GetInputStimulus(
            IReadOnlyList<int> inputLevels,
            InputStimulusType inputStimulusType,
            EnvironmentName environment,
            FittingFormulaName fittingFormula,
            SpectrumDefinition outputSpectrumDefinition,
            Bandwidth bandwidth,
            bool includeMicrophoneLocationEffectInInput,
            bool skipInputLevelFiltering = false);
    }

    /// <summary>
    /// Supplies the soft level offset that is added to the input stimulus for an environment.
    /// </summary>
    public interface ISoftLevelOffsetProvider
    {
        /// <summary>
        /// Returns an offset in whole dB for the given environment.
        /// </summary>
        int GetSoftLevelOffset(EnvironmentName environment);
    }
}
