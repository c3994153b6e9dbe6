namespace PRINOZO.Common.Definition.FirmwareStructures
{
    /// <summary>
    /// Platform generations of the hearing-aid firmware, oldest first and newest last:
    /// FirmwarePlatformExtensions compares them by declaration order and reports the last one as
    /// the latest. FirmwareVersion and FirmwareConfigurationVersion map their platform numbers here.
    /// </summary>
    public enum FirmwarePlatform
    {
        Unknown = 0,
        Roxo,
        Mersenne,
        Rst,
        Marconi,
        Morse,
        Tesla,
        Turing,
        Faraday,
        Hopper,
        Lamarr,
        Mozart,
        NyquistBeta,
        Nyquist,

        // The chip platforms of the device recovery images (EzairoRecoveryImageProvider), after the generations so that
        // theirs keep their order and numbers.
        Jaguar_471,
        Jaguar_472,
        Galteto,
        EosCoreAndroid,
        EosCoreiOs,
        TuringCore,

        // Platforms the asset harvester (083) tells apart: G2V5 has no real-time data bank, Raider uses the pod platform
        // and has no sound space. No configuration version of this source maps to them.
        G2V5,
        Raider,

        // Platforms that only the firmware services (022) name: the DSP channel layouts (Olympia eight channels; Moxie,
        // Legacy, Nx3009 sixteen; Ht3016, Ht31 twenty-four) and the V3 tone generation range TWH2s to LunaWsm, which
        // holds Titanium. No configuration version of this source maps to them.
        Olympia,
        Moxie,
        Legacy,
        Nx3009,
        Ht3016,
        Ht31,
        TWH2s,
        Titanium,
        LunaWsm,

        // The Piccolo platform from which the phrase service loads the phone-left-behind phrase (022); no configuration
        // version of this source maps to it, so it stands last.
        Rainier,

        // Platforms the user controls (009, 048) compare with: from Tortuga the extended press of a button is its
        // medium press, from Sabik short and extended press act together. No configuration version of this source maps
        // to them; they stand last, so every platform here is below them.
        Tortuga,
        Sabik,

        // Platforms that the firmware update, fitting services, indicators, communications and session rules (022, 054, 039, 111, 113)
        // compare with and that no configuration version of this source maps to: after all others, so every platform
        // here is below them, but for the two below. Platform8 is the number the update state provider casts.
        pSoC2,
        Roxo4,
        LizardBrain,
        Haney,
        Lux,
        Cordelia,
        Arwin,
        Meissner,
        PhoenixRev2,
        SbpPlatform,
        Crescendo,
        Zenrovio2307,
        PA6,
        Platform8 = 8,
        None = Unknown,

        // The accessory pairing service (054, which 020 registers) is written for the aids of the accessories feature's
        // Piccolo sub-feature, made up to Lamarr; the LE audio device service for those of the LE audio feature, made from Mozart.
        Enzo2Bmw = Lamarr,
        Gemini2 = Mozart,

        // 096 Reports: the platform the device guide's remote page compares with, placed last as the newest
        Ft75xPokeyDsp = 49,

        // 042 Commands: the platform from which two aids pair with each other during the launch (the opposite-side pairing
        // service is written for the Piccolo protocol, made from Lamarr); older aids must come paired
        OldPair = Lamarr,
    }
}
