/*
 * Lists the NFMI subsystem's commands as read-only properties, one per command interface, each
 * named after the command and its version. InjectMessage is the only command here offered in two
 * versions, V1 and V2, so callers pick the version explicitly.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiSubsystem
    {
        INfmiGetAudioQualityTestResultsV1Command GetAudioQualityTestResultsV1 {get;}
        INfmiGetCapabilitiesV1Command GetCapabilitiesV1 {get;}
        INfmiGetControlFlagsV1Command GetControlFlagsV1 {get;}
        INfmiGetE2eCommandCapabilitiesV1Command GetE2eCommandCapabilitiesV1 {get;}
        INfmiGetRadioInfoV1Command GetRadioInfoV1 {get;}
        INfmiGetRssiTestResultsV1Command GetRssiTestResultsV1 {get;}
        INfmiGetStatusV1Command GetStatusV1 {get;}
        INfmiInjectMessageV1Command InjectMessageV1 {get;}
        INfmiInjectMessageV2Command InjectMessageV2 {get;}
        INfmiNoOpV1Command NoOpV1 {get;}
        INfmiSetControlFlagsV1Command SetControlFlagsV1 {get;}
        INfmiSetSwmOutputValueV1Command SetSwmOutputValueV1 {get;}
        INfmiStartAudioQualityTestV1Command StartAudioQualityTestV1 {get;}
        INfmiStartAudioStreamTestV1Command StartAudioStreamTestV1 {get;}
        INfmiStartRssiTestV1Command StartRssiTestV1 {get;}
        INfmiStopAudioStreamTestV1Command StopAudioStreamTestV1 {get;}
    }
}
