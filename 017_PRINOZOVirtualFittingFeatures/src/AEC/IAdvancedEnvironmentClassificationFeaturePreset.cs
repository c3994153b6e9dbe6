/*
 * Declares what each environment classification preset adjusts: five integer levels for wind,
 * machine, music, speech-in-noise and transient noise, plus switches for binaural speech-in-noise
 * reduction and DAM noise reduction. SupportsMonauralNoiseReduction is a plain flag, not an
 * adjustment. The internal interface extends the public one with a read-only noise reduction mode,
 * which keeps that value off the public interface.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC
{
    public interface IAdvancedEnvironmentClassificationFeaturePreset : IFeaturePreset, IHasPresetIndex
    {
        IAdjustment<int> WindGainReductionLevel { get; }
        IAdjustment<int> MachineGainReductionLevel { get; }
        IAdjustment<int> MusicGainAdaptationStrength { get; }
        IAdjustment<int> SpeechInNoiseGainReductionLevel { get; }
        IAdjustment<int> TransientNoiseReductionLevel { get; }

        IAdjustment<bool> IsBinauralSpeechInNoiseGainReductionEnabled { get; }

        /// <summary>
        /// Used for TOUCH 4.2 DAM Gaymore2 and TOUCH 3.2 DAM
        /// </summary>
        IAdjustment<bool> UseDamNoiseReduction { get; }

        /// <summary>
        /// Indicates if the preset supports SpeechInNoiseGainReduction
        /// </summary>
        bool SupportsMonauralNoiseReduction { get; }
    }

    public interface IAdvancedEnvironmentClassificationFeaturePresetInternal : IAdvancedEnvironmentClassificationFeaturePreset
    {
        IReadOnlyAdjustment<NoiseReductionMode> NoiseReductionModeAdjustment { get; }
    }
}
