namespace ProFit.Resources.GlobalResources
{
    public enum UIConfigurationFeature
    {
        /// <summary>
        /// Each member is a feature switch. Implicit values mean new switches belong at the end, so
        /// any stored numbers keep matching their switch.
        /// </summary>
        CablesAndConnectors,
        AboutDSLv5,
        ProductFiltering,
        ProductSelectionStyle,
        ProductSelectionTier,
        HearingAidTest,
        AcousticOptions,
        OnlineOrdering,
        ServiceRequest,
        ShowExperienceManagerAsAdvancedFeature,
        UseBCAudiogramPointsByDefault,
        InspireHelp,
        ZenrovioOnline,
        SimulateCros,
        RemoteCloudProgramming,
        RenewalCode,
        LatestNews,
        Resources,
        PersonalVoiceAssistant,
        AudiologyOnDemand,
        SmartphoneCompatibility,
        ProFitUpdater,
        MyZenrovio,
        ShowBothParisAndStarLink2Remotes,
        RemoteMicPlus,
        MiniRemoteMic,
        ScifMode,
        ProgrammerFirmwareUpdate,
        GenAIProFitAssistant,
        HearingAidLockCode,
        RemImcModuleSave,
        RemSnapshotSave,
        RemMpoSweep,
        TinnitusReadOnly,
        GallaVikSSO,
        /// <summary>
        /// The long names act as keys, so renaming one orphans whatever configuration refers to the
        /// old name.
        /// </summary>
        PatientDisplayShowsPatientIDInsteadOfName,
        QuickFitFineTuningWorkflowOverride,
        ExpandFineTuningTablesByDefault,
        GraphDisplayComboOnUpperGraphs,

        // 065: its names (bone conduction points; tinnitus at most read-only)
        ShowBoneConductionThresholds = UseBCAudiogramPointsByDefault,
        Tinnitus = TinnitusReadOnly,

        // 042 Commands/Directors: names the commands and directors use (another version's names joined to the declared ones; None, the TeleHear portal and the wireless certificates take the next numbers)
        None = 39,
        UITeleHearPortalAccess = 40,
        WirelessCertificates = 41,
        DSLv5InstrumentSupport = AboutDSLv5,
        Help = InspireHelp,
        OnDemand = AudiologyOnDemand,
        ProFitAiAssistant = GenAIProFitAssistant,
        UIConfigurationFeatureScifMode = ScifMode,
        UIOrderOnlineAccess = OnlineOrdering,
        UIResourcesAccess = Resources,
        UIServiceRequestAccess = ServiceRequest,
        ZenrovioRx = SmartphoneCompatibility,

        // 078: the start's updater check under the declared updater feature
        Updating = ProFitUpdater,
    }
}
