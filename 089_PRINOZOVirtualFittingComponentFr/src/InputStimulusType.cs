namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Kind of input signal a fitting spectrum was computed for.
    /// </summary>
    public enum InputStimulusType
    {
        Speech,
        Sinusoid,
        PinkNoise,
        Noise,
        Broadband,
        NativeTarget,
        Chirp60,
        Pediatric,
        Calibrated,
        Live,
        ToneSpeechWeighted,
        Off,
        BandsOfNoise,
        Data,
        Soft,

        /// <summary>The spelling several callers use for <see cref="Sinusoid"/>.</summary>
        PureTone = Sinusoid,

        /// <summary>Target match's spelling for <see cref="PinkNoise"/>.</summary>
        Pink = PinkNoise,

        // Stimuli the fitting services and models (054, 011, 004) name: distinct members;
        // PureToneSignal is the pure tone.
        PureToneSignal = Sinusoid,
        AllPassNoise = 19,
        Composite,
        On,
        OutputTarget,
        Rainier,

        // 042 Commands/Directors: names the commands and directors use
        NoInput = Off,

        // 096 fitting graphs: the ITU-T speech stimulus and the pulsed stimulus of the loudness verification
        CCITT_speech = 15,
        Pulsed = 16,

        // 096 Reports: stimuli the fitting report's channel values name
        SSN60 = 17,
        MPO = 18,

        // members the application main part (042) uses; the mediator's sweep is the sinusoid
        RecordedSpeech = 24,
        Stationary = 25,
        Sweep = Sinusoid,
        TestStim = 27,
        // 096 AutoRealEar: the continuous sweep of the real-ear maximum-output model
        ContinuousSweep = 28,
        // 042 Dialogs/UserPreferences: the target tab's white noise is the declared Noise
        WhiteNoise = Noise,
    }
}
