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

        // 042 Commands/Directors: names the commands and directors use (another version's names joined to the declared ones, the TeleHear portal the cloud's)
        None = 39,
        UITeleHearPortalAccess = RemoteCloudProgramming,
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

        // 096 (fitting views): the features its views ask for
        HiDef = 42,
        DacAttachments = 43,
        MFASupport = 44,
        MiniMicSupport = MiniRemoteMic,
        NuanceBodyWornStreamingAccessory = 46,
        NuanceBodyWornBodyMicStreamingAccessory = 47,
        RemMeasurementsProvideMultipleAidedCurves = 48,
        MeasurementsUsesAidedCurves = 49,
        TargetableAudiogram = 50,

        // 023, 028: the cloud features they ask for (client names hidden = the patient ID shown instead)
        HideClientFirstAndLastName = PatientDisplayShowsPatientIDInsteadOfName,
        AlreZaSSOEnabled = 52,
        AlrezaCloudFeatures = 53,

        // 105 Toast: the programmer update information is the programmer firmware update's
        ProgrammerUpdateInformation = ProgrammerFirmwareUpdate,

        // 105 Navigation: the fitting SCIF feature, which is the SCIF mode, and fitting links
        FittingScif = ScifMode,
        FittingLinks = 55,

        // 105 SimulateProducts: the product selection's tier, style and CROS (simulation) features
        EnableProductSelectionTier = ProductSelectionTier,
        EnableProductSelectionStyle = ProductSelectionStyle,
        EnableCross = SimulateCros,

        // 078: the start's updater check under the declared updater feature
        Updating = ProFitUpdater,

        // 042: the renewal check is the renewal code's; the general and information tabs ask for the lock code and the updater
        RenewalDate = RenewalCode,
        SupportHAReWritableLockCode = HearingAidLockCode,
        UpdaterSupported = ProFitUpdater,
    }
}
