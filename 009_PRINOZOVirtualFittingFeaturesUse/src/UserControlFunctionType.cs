namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// The kind of a user control function, as the features, indicators and views group the functions; feature
    /// data names them in its capabilities. The first group is what <see cref="UserControlFunction"/>s map to, the
    /// others are the kinds that older firmware and the device guide know.
    /// </summary>
    public enum UserControlFunctionType
    {
        None,
        Disabled,
        Memory,
        Volume,
        Tinnitus,
        Balance,
        Mute,
        PowerOff,
        AccessoryStream,
        AccessoryVolume,
        ManualAlert,
        PersonalVoiceAssistant,
        TuningAssistant,
        OfflineMode,

        All,
        AlwaysOn,
        MemoryChange,
        Program,
        SwitchProgram,
        VolumeControl,
        VolumeChange,
        VolumeButtons,
        NonMemoryVolume,
        BalanceControl,
        TinnitusControl,
        TinnitusLevel,
        TinnitusGeneratorControl,
        TinnitusReserveOutputStepSize,
        UserControlTinnitusLevel,
        DeliverTinnitusStimulus,
        AccessoryStreaming,
        AccessoryStreamStartStop,
        LeAudioMedia,
        Bluetooth,
        E2E,
        SyncTelecoil,
        TelephoneSensor,
        PhoneCall,
        HA2PhoneControl,
        TvControl,
        RemoteTrigger,
        SmartSwitch,
        SwitchSODS,
        Sequencing,
        SprinklerMode,
        ButtonPress,
        ChangeBeepTones,
        EdgeMode,
        HearingEmergency,
        AdaptiveTuningAssistant,
        TuningAssistantActivateODAT,
    }
}
