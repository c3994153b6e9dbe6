/*
 * Lists the user interface feature identifiers as explicit int values and declares an obsolete
 * async command that executes one feature. The command sends a UserInterfaceFeatureId with an int
 * argument and UserInterfaceExecuteFeatureControlFlags, and returns an int. Every member has an
 * explicit value, so the assignments fix the numbers, not the declaration order. Callers can still
 * cast any int to this type, named or not.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    /// <summary>
    /// The values are sparse: 28, 29 and 39 through 44, among others, have no name. A cast such as
    /// (UserInterfaceFeatureId)28 still compiles and yields an unnamed value for which
    /// Enum.IsDefined returns false.
    /// </summary>
    public enum UserInterfaceFeatureId : int
    {
        DoNothing = 0,
        /// <summary>
        /// Many names come in pairs, with and without the NoE2e suffix, and each has its own
        /// number; for example, ToggleMute is 17 while ToggleMuteNoE2e is 1.
        /// </summary>
        ToggleMuteNoE2e = 1,
        IncrementMemoryNoE2e = 2,
        DecrementMemoryNoE2e = 3,
        RefreshMemoryNoE2e = 4,
        HomeMemoryNoE2e = 5,
        IncrementVolumeNoE2e = 6,
        DecrementVolumeNoE2e = 7,
        SprinklerUpVolumeNoE2e = 8,
        SprinklerDownVolumeNoE2e = 9,
        /// <summary>
        /// This member is declared before its increment partner but numbered after it; the explicit
        /// assignments keep 10 for increment and 11 for decrement.
        /// </summary>
        DecrementTinnitusVolumeNoE2e = 11,
        IncrementTinnitusVolumeNoE2e = 10,
        DecrementTinnitusAndMicVolumeNoE2e = 13,
        IncrementTinnitusAndMicVolumeNoE2e = 12,
        SprinklerUpTinnitusVolumeNoE2e = 14,
        EnterAtrNoE2e = 15,
        LeaveAtrNoE2e = 16,
        ToggleMute = 17,
        IncrementMemory = 18,
        DecrementMemory = 19,
        RefreshMemory = 20,
        HomeMemory = 21,
        IncrementVolume = 22,
        DecrementVolume = 23,
        SprinklerUpVolume = 24,
        SprinklerDownVolume = 25,
        IncrementTinnitusVolume = 26,
        DecrementTinnitusVolume = 27,
        SprinklerUpTinnitusVolume = 30,
        EnterAtr = 31,
        LeaveAtr = 32,
        MuteStateSyncOnly = 33,
        MemorySyncOnly = 34,
        VolumeSyncOnly = 35,
        SprinklerDownTinnitusVolumeNoE2e = 36,
        SprinklerDownTinnitusVolume = 37,
        TinnitusSyncOnly = 38,
        IncrementBalanceNoE2e = 45,
        DecrementBalanceNoE2e = 46,
        SprinklerUpBalanceNoE2e = 47,
        SprinklerDownBalanceNoE2e = 48,
        IncrementMemoryNoIndicator = 54,
        DecrementMemoryNoIndicator = 55,
        MemorySyncOnlyNoIndicator = 56,
        EnterAtrNoIndicator = 57,
        LeaveAtrNoIndicator = 58,
        ToggleFavoriteMemoryNoE2e = 61,
        ToggleTinnitusNoE2e = 62,
        PowerOffNoE2e = 63,
        ToggleStreamingNoE2e = 64,
        ToggleStreaming = 65,
        IncrementAccessoryStreamingVolumeNoE2e = 67,
        DecrementAccessoryStreamingVolumeNoE2e = 68,
        SprinklerUpAccessoryStreamingVolumeNoE2e = 69,
        SprinklerDownAccessoryStreamingVolumeNoE2e = 70,
        IncrementAccessoryStreamingVolume = 71,
        DecrementAccessoryStreamingVolume = 72,
        SprinklerUpAccessoryStreamingVolume = 73,
        SprinklerDownAccessoryStreamingVolume = 74,
        AccessoryStreamingVolumeSyncOnly = 75,
        TriggerManualAlert = 76,
        CancelAlert = 77,
        ToggleWiCrosTxMuteNoE2e = 80,
        PowerOff = 89,
        /// <summary>
        /// From here the values run above 1000. The Lea sprinkler pair is also listed out of
        /// numeric order, with SprinklerUp at 1111 declared before SprinklerDown at 1110.
        /// </summary>
        IncrementLeaStreamingVolumeNoE2e = 1108,
        DecrementLeaStreamingVolumeNoE2e = 1109,
        SprinklerUpLeaStreamingVolumeNoE2e = 1111,
        SprinklerDownLeaStreamingVolumeNoE2e = 1110,
        IncrementLeaStreamingVolume = 1112,
        DecrementLeaStreamingVolume = 1113,
        SprinklerUpLeaStreamingVolume = 1115,
        SprinklerDownLeaStreamingVolume = 1114,
        SetUpLeaStreamingVolume = 1116,
        SetDownLeaStreamingVolume = 1117,
        LeaStreamingVolumeSyncOnly = 1118,
        SetAshaStreamingVolumeNoIndicator = 1119,
        SetNoiseReductionStrengthNoE2e = 1120,
        SetWindReductionStrengthNoE2e = 1121,
        UnmuteSetUpVolume = 1122,
        UnmuteSetDownVolume = 1123,
        UnmuteSetUpTinnitusVolume = 1124,
        UnmuteSetDownTinnitusVolume = 1125,
        DemoMemory = 1135,

        /// <summary>
        /// This block mixes values below and above its neighbours, such as 1000 next to 91, and C#
        /// accepts duplicate enum values without error. Check any new number against the whole enum
        /// first.
        /// </summary>
        SaveAccessoryStreamingVolume = 1000,
        SaveAndUpdateAccessoryStreamingVolume = 1001,
        StartUpMemory = 1006,
        UpdateAccessoryStreamingVolume = 1005,
        PlayIndicator = 1007,
        EnterAutoSwitchMemory = 1008,
        ExitAutoSwitchMemory = 1009,
        EnterE2eAtr = 1010,
        LeaveE2eAtr = 1011,
        SetAccessoryStreamingVolume = 1081,
        SetBalance = 1080,
        SetMemory = 1076,
        SetVolumeNoIndicator = 1077,
        SetTinnitusVolume = 1078,
        SetStreamingVolume = 1079,
        SetTinnitusMute = 1083,
        PowerOffRadioNoE2e = 91,
        PowerOffRadio = 90,
        PowerOnRadioNoE2e = 1133,
        PowerOnRadio = 1132,
        DecrementGassVolume = 1094,
        IncrementGassVolume = 1095,
        SetUpAccessoryStreamingVolume = 1101,
        SetUpTinnitusVolume = 1103,
        SetUpVolume = 1099,
        SetDownAccessoryStreamingVolume = 1102,
        SetDownTinnitusVolume = 1104,
        SetDownVolume = 1100,
        ToggleAdaptiveTuningModeNoE2e = 1096,
        ToggleAdaptiveTuningMode = 1097,
        SetAdaptiveTuningModeNoE2e = 1098,
        StartStopAccessoryStreaming = 1085,
        MuteAndSetUnmuteVolume = 1086,
        MuteTinnitusAndSetUnmuteVolume = 1087,
        RunSelfCheckDiagnostics = 1090,
        SetWiCrosTxMute = 1091,
        RequestPva = 1092,
        NotifyPvaStatus = 1093,
        SetEqualizerBassNoE2e = 1105,
        SetEqualizerMiddleNoE2e = 1106,
        SetEqualizerTrebleNoE2e = 1107,
        SetMute = 1082,
        SetMicMute = 1131,
        PlayTestIndicator = 1012,
        SetPowerRadioOn = 1134,
    }

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2 instead.")]
    public interface IUserInterfaceExecuteFeatureCommandV2 : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Unlike most of the commands here, this one returns an int result rather than a bare
        /// Task.
        /// </summary>
        Task<int> ExecuteUserInterfaceFeatureAsync(UserInterfaceFeatureId featureId, int featureArgument, UserInterfaceExecuteFeatureControlFlags controlFlags);
    }
}
