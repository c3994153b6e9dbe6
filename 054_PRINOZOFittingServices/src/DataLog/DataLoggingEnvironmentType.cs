namespace PRINOZO.Fitting.Services.DataLog
{
    /// <summary>
    /// Defines which environment slots to aggregate separately.
    /// This is NOT 1-1 with firmware environment slots.
    /// </summary>
    public enum DataLoggingEnvironmentType
    {
        /// <summary>
        /// An environment with noise only.
        /// </summary>
        NoiseOnly,

        /// <summary>
        /// An environment with machine noise.
        /// </summary>
        MachineNoise,

        /// <summary>
        /// An environment with  noise management.
        /// </summary>
        NoiseManagement,

        /// <summary>
        /// Quiet.
        /// </summary>
        Quiet,

        /// <summary>
        /// Normal.
        /// </summary>
        Normal,

        /// <summary>
        /// An environment with speech only.
        /// </summary>
        SpeechOnly,

        /// <summary>
        /// An environment with wind noise.
        /// </summary>
        WindNoise,

        /// <summary>
        /// An environment with music.
        /// </summary>
        Music,

        /// <summary>
        /// Binaural noise reduction.
        /// </summary>
        BinauralNoiseReduction,

        // 096 Reports: the data log report's spellings of the environments above
        Noise = NoiseOnly,
        Machinery = MachineNoise,
        Wind = WindNoise,
        // 096 DataLogging: the soft, loud and windy environments; miscellaneous is normal, speech in noise is noise management
        Soft = 9,
        Loud = 10,
        WindyDay = 11,
        Miscellaneous = Normal,
        SpeechInNoise = NoiseManagement,
    }
}
