namespace ProFit.Application.FittingLogicCore.Indicators
{
    /// <summary>
    /// Member order sets the numeric values, so add new groups at the end if values are stored or
    /// sent. AllIndicators is 0.
    /// </summary>
    public enum IndicatorGroup
    {
        AllIndicators,

        #region Battery

        /// <summary>
        /// The regions group members for reading only and have no effect on their values.
        /// </summary>
        LowBattery,

        #endregion

        #region Alert Indicators

        /// <summary>
        /// Alert indicator groups. The members from PowerOn to GenericFail take consecutive values.
        /// </summary>
        PowerOn,
        
        MemChange,
        InformativeMemories,

        Telephone,
        InformativeMemoryTelephone,
        Standby,
        SelfCheckPass,
        SelfCheckFail,
        Reminder,
        T2Wake,
        SpecialFeature,
        PhoneAlertIndicator,
        GenericFail,

        #endregion

        #region Truelint

        /// <summary>Stting group for Stream Boost</summary>
        TruLinkStreamBoost,

        #endregion

        #region NoiseControl

        /// <summary>Feedback for NoiceControl</summary>
        NoiseControl,

        #endregion

        #region Volume Control Indicator Groups

        /// <summary>
        /// Volume control cues for each control state: at maximum, increase, programmed level,
        /// decrease, at minimum, and in between.
        /// </summary>
        VCMax,
        VCIncrease,
        VCProgrammed,
        VCDecrease,
        VCMin,
        VCIntermediate,

        /// <summary>Confirming an up/down press press</summary>
        VC,

        /// <summary>Generic confirmation of Contextual Volume Control State</summary>
        ContextualVC,

        #endregion

        #region Tinnitus

        /// <summary>
        /// Indicator cue for the tinnitus feature.
        /// </summary>
        Tinnitus,

        #endregion

        #region CROS

        /// <summary>For stating that the Cros Stream has been started</summary>
        CrosStreamStart,

        /// <summary>For stating that the Cros Stream has been stopped</summary>
        CrosStreamStop,

        /// <summary>For stating that the Cros Stream VC balance has been changed</summary>
        CrosVCBalance,

        /// <summary>For stating that the Cros Stream balance has been changed</summary>
        CrosBalance,

        #endregion

        #region Power Off

        /// <summary>For stating that hearing aid is shut off</summary>
        PowerOff,

        #endregion

        #region FallSensorSettings

        /// <summary>Cue for AutoFallManagement</summary>
        AutoFallManagement,
        /// <summary>
        /// Cue for manual fall management; pairs with AutoFallManagement above.
        /// </summary>
        ManualFallManagment,

        #endregion

        #region Truelink Accessory Device

        /// <summary>Feedback for : Accessory streaming, and accessory streaming while controlling VC</summary>
        AccessoryStream,
        /// <summary>
        /// Accessory stream cue used while the contextual volume control is active.
        /// </summary>
        AccessoryStreamForContextualVC,

        #endregion TruelinkAccessoryDevice

        #region PersonalAssistant

        /// <summary>
        /// Personal assistant cues. OfflineMode belongs to the same region.
        /// </summary>
        PersonalAssistant,
        TuningAssistant,
        OfflineMode,

        #endregion
        // 096 Indicators: the panels' groups (volume control, balance, the volume control panel's media volume control that
        //  its increase tone looks up as volume control, dynamic content, the global switches)
        VolumeControl,
        Balance,
        MediaVolumeControl = VolumeControl,
        Dynamic,
        GlobalBool,
    }
}
