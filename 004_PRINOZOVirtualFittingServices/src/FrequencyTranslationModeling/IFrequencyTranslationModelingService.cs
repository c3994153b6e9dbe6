using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using System;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling
{
    /// <summary>
    /// Indicates the frequency translation candidacy for the audiogram
    /// </summary>
    public enum FrequencyTranslationAudiogramCandidacy
    {
        /// <summary>
        /// Does not qualify for frequency translation
        /// </summary>
        None = 0,

        /// <summary>
        /// A borderline frequency translation candidate
        /// </summary>
        Borderline = 1, 

        /// <summary>
        /// Indicates the user passes frequency translation candidacy
        /// </summary>
        Normal = 2,

        // 065: its spellings
        BorderlineCandidate = Borderline,
        NormalCandidate = Normal,
        // 096 FrequencyTranslation: its spellings (a candidate is a normal one, not a candidate is none)
        Candidate = Normal,
        NotCandidate = None,
    }

    /// <summary>
    /// Provides an interface to the frequency translation OAE service
    /// </summary>
    public interface IFrequencyTranslationModelingService : IVirtualFittingService
    {
        /// <summary>
        /// Gets called when a change is made to the modeled input speech spectrum.
        /// </summary>
        event EventHandler<ModelChangedEventArgs> HighFrequencySpeechOutputChanged;

        /// <summary>
        /// Gets the high frequency speech input spectrum for use in modeling
        /// </summary>
        /// <returns>Spectrum representing the input</returns>
        Spectrum GetHighFrequencySpeechInputSpectrum();

        /// <summary>
        /// Gets the DSP frequency above which this service should state that it does nothing and defer to the instrument's other processing
        /// </summary>
        double IgnoreThisDspFrequencyAndAbove { get; }

        /// <summary>
        /// Gets the states as to freqeuency translation candidacy (match-to-target return 3044)
        /// </summary>
        /// <param name="presetIndex">Index of the preset instance</param>
        /// <returns>Value indicating the candidacy of the audiogram</returns>
        FrequencyTranslationAudiogramCandidacy GetThePairedFrequencyTranslationCandidacy(int presetIndex);


        /// <summary>
        /// Gets the modeled response to the clean speech input spectrum provided by GetHighFrequencySpeechInputSpectrum().
        /// </summary>
        /// <param name="presetIndex">The index of the preset instance</param>
        /// <param name="couplerMode">The mode of the 2cc coupler</param>
        /// <param name="levelUnit">The level unit to use for the output spectrum</param>
        /// <returns></returns>
        Spectrum GetModeledResponse(int presetIndex, CouplerMode couplerMode, LevelUnit levelUnit);
    }
}
