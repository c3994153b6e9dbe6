namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Acoustic reference a fitting spectrum is given in.
    /// </summary>
    public enum CouplerMode
    {
        RealEar,
        TwoCc,
        Insertion,
        Gauge,
        EightCm3,
        AcSim2Cc,
        Passthrough,
        Input,
        NotSpecified,
        InSitu,
        CouplerMounted,

        /// <summary>The spelling the NAL-NL1 formula and the tinnitus tables use for <see cref="RealEar"/>.</summary>
        Ear = RealEar,

        /// <summary>The spelling the Music native target uses for <see cref="Insertion"/> (its insertion SPL audiogram).</summary>
        Insert = Insertion,

        /// <summary>Target match's spelling for <see cref="TwoCc"/>.</summary>
        Coupled2cc = TwoCc,

        // Couplers the fitting services and models (054, 011, 004) name: distinct members.
        Acoustic = 16,
        Dc2cc,
        DualMic,
        Hearts,
        Earhook,
        Hac,
        Open1cc,
        Vented,

        // 054 (ANSI test): the coupler of its reference test gain: a distinct member.
        Gain,

        // 065: the fitting logic's spellings (CouplerGain: the gain views' 2cc coupler; Default: the coupler the older tinnitus manager passes there); Test: a distinct member
        Coupler2cc = TwoCc,
        CouplerGain = TwoCc,
        Default = TwoCc,
        REM = RealEar,
        RealEarResponse = RealEar,
        Test = 25,

        // 042 Commands/Directors: the real-ear wizard's output and the simulated insertion gain and real-ear SPL commands are real ear
        Normal = RealEar,
        Speckmeca = RealEar,

        // 096 fitting graphs: the 2cc output view (beside Input)
        Output = 13,

        // 096 Reports: couplers the fitting report's channel values name
        RIES2cc = 14,
        BE1993 = 15,

        // members the application main part (042) uses: the mediator's occluded coupler is the 2cc coupler, its open one real ear
        // (the real-ear switch's), the verification report's slope coupler 2cc
        Occluded = TwoCc,
        Open = RealEar,
        RevisedEarSimulator = 28,
        TwoCCSlope = TwoCc,
        // 096 AutoRealEar: the real-ear-to-coupler-difference coupler of that model
        RECD = 30,
    }
}
