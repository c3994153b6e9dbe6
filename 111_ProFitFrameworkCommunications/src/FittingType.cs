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

        // 065: the live fitting types real time runs in: the local live fittings
        LiveSpeechMapping = Normal,
        LiveNoBtst = SessionConnect,
        LiveFastSpeechMapping = SwapFit,

        // 052: members the MVC controllers and models name
        NewLive = Normal,
        Remote = RemoteFitting,
        Retrieved = 10,
        UpdateFitting = UpdateFirmware,
        TwoPartEasyTuneUpdate = UpdateTier,

        // 042 Commands/Directors: names the commands and directors use (another version's names joined to the declared ones)
        Monaural = Normal,
        PaperLess = SwapFit,
        Interpretation = Normal,
        FW = UpdateFirmware,
        FWT = UpdateTier,
        RESET_TO_FACTORY_PROGRAM = ResetToFactorySettings,
        CA = SessionConnect,

        // 105 Toast: the simulated and demo fitting types the communications status names
        ModelWithVirtualDevice = 16,
        SimulatedModel = 17,
        SimulatedProgrammer = 18,
        LocalDemo = 19,

        // members the application main part (042) uses
        Binaural = 20,
        BinauralCros = 21,
        ClientConnect = RemoteFitting,
        // 042 StartFittingStateMachine: the start-fitting states' types (another version's names joined to the types the launch
        //  commands give)
        LiveFitting = SessionConnect,
        Reset = ResetToFactorySettings,
        NewSession = SessionConnect,
        Simulation = SwapFit,
        Diagnostics = 25,
        Resistive = 26,
        ContinueSession = SwapFit,
        ChargerVerify = UpdateFirmware,
        CustomVoice = UpdateTier,
        DeviceUpdate = Normal,
        VirtualFitting = 31,
        ApplySession = 32,
        VirtualFittingPlus = 33,
        DemoFitting = 34,
        RIEchoService = 35,
        SupportMode = 36,
        SupportModeStandalone = 37,
        Remake = 38,
        NewFit = ResetToFactorySettings,
        OnPremiseLiveSession = SessionConnect,
        RemoteLiveSession = RemoteFitting,
        RemoteNonLiveWorkSession = RemoteFitting,
        None = 43,
    }
}
