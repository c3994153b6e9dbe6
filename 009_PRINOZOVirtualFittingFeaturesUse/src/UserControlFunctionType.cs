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
        TinnitusControl,
        LeAudioMedia,
        Bluetooth,
        E2E,
        SyncTelecoil,
        TelephoneSensor,
        PhoneCall,
        HA2PhoneControl,
        RemoteTrigger,
        SmartSwitch,
        SwitchSODS,
        SprinklerMode,
        ButtonPress,
        ChangeBeepTones,

        // Joined: the names the rules, indicators and views test for the kinds above (what
        // ToUserControlFunctionType gives a gesture), and the device guide's program switching.
        VolumeControl = Volume,
        VolumeChange = Volume,
        VolumeButtons = Volume,
        NonMemoryVolume = Volume,
        BalanceControl = Balance,
        TinnitusLevel = Tinnitus,
        TinnitusGeneratorControl = Tinnitus,
        TinnitusReserveOutputStepSize = Tinnitus,
        UserControlTinnitusLevel = Tinnitus,
        DeliverTinnitusStimulus = Tinnitus,
        TvControl = Tinnitus,
        Sequencing = Tinnitus,
        AccessoryStreaming = AccessoryStream,
        AccessoryStreamStartStop = AccessoryStream,
        HearingEmergency = ManualAlert,
        AdaptiveTuningAssistant = TuningAssistant,
        TuningAssistantActivateODAT = TuningAssistant,
        EdgeMode = TuningAssistant,
        SwitchProgram = Program,
    }
}
