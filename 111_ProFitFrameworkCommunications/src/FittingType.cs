namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Selects which start-fitting flow runs. Normal is 0 and is the default. UpdateFirmware and
    /// UpdateTier return the aid to a normal session afterwards, so they act as continuation
    /// sources.
    /// </summary>
    public enum FittingType
    {
        // Regular fitting session.
        Normal,

        // Connecting to a patient via a session for the first time in this office.
        //  See StartFittingAidsSessionConnect as well.
        SessionConnect,

        // This is an alternative, non-starting fitting, just requesting
        //  communication with some side, not reading it.
        ResetToFactorySettings,

        // Swapping bad hearing aid for good hearing aid.
        SwapFit,

        //This is an alternative fitting that allows the hearing aid firmware to be updated then returns
        //  the aid to a normal fitting session.
        UpdateFirmware,

        // This is an alternative fitting that allows a tier change to be performed then returns
        //  the aid to a normal fitting session.
        UpdateTier,

        /// <summary>
        /// FittingType for when we are initiating a remote fitting with a remote programming cloud session
        /// </summary>
        RemoteFitting,

        // 065: the live real-time fitting types no file numbers: values of their own
        LiveSpeechMapping,
        LiveNoBtst,
        LiveFastSpeechMapping,

        // 052: members the MVC controllers and models name
        NewLive = Normal,
        Remote = RemoteFitting,
        Retrieved = 10,
        UpdateFitting = 11,
        TwoPartEasyTuneUpdate = 12,

        // 042 Commands/Directors: names the commands and directors use (another version's names joined to the declared ones; the rest take the next numbers)
        Monaural,
        PaperLess,
        Interpretation,
        FW = UpdateFirmware,
        FWT = UpdateTier,
        RESET_TO_FACTORY_PROGRAM = ResetToFactorySettings,
        CA = SessionConnect,

        // 105 Toast: the simulated and demo fitting types the communications status names (next numbers)
        ModelWithVirtualDevice = 16,
        SimulatedModel = 17,
        SimulatedProgrammer = 18,
        LocalDemo = 19,

        // members the application main part (042) uses
        Binaural = 20,
        BinauralCros = 21,
        ClientConnect = 22,
        // 042 StartFittingStateMachine: the start-fitting states' types (another version's names; a live fitting is the regular one, the rest take the next numbers)
        LiveFitting = Normal,
        Reset = ResetToFactorySettings,
        NewSession = 23,
        Simulation = 24,
        Diagnostics = 25,
        Resistive = 26,
        ContinueSession = 27,
        ChargerVerify = 28,
        CustomVoice = 29,
        DeviceUpdate = 30,
        VirtualFitting = 31,
        ApplySession = 32,
        VirtualFittingPlus = 33,
        DemoFitting = 34,
        RIEchoService = 35,
        SupportMode = 36,
        SupportModeStandalone = 37,
        Remake = 38,
        NewFit = 39,
        OnPremiseLiveSession = 40,
        RemoteLiveSession = 41,
        RemoteNonLiveWorkSession = 42,
        None = 43,
    }
}
