/*
 * Gathers the audio subsystem's commands behind one read-only object. There is one getter per
 * command interface, so callers reach every audio operation through a single reference.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudioSubsystem
    {
        /// <summary>
        /// StartToneV1A is the only property here typed as a V1a command interface; every other
        /// property uses a numbered version.
        /// </summary>
        IAudStartToneV1aCommand StartToneV1A { get; }
        IAudGetAppletsV1Command GetAppletsV1 { get; }
        IAudGetAudioAppletCapabilitiesV1Command GetAudioAppletCapabilitiesV1 { get; }
        IAudGetCapabilitiesV1Command GetCapabilitiesV1 { get; }
        IAudGetControlFlagsV1Command GetControlFlagsV1 { get; }
        IAudGetStatusV1Command GetStatusV1 { get; }
        IAudNoOpV1Command NoOpV1 { get; }
        IAudSetControlFlagsV1Command SetControlFlagsV1 { get; }
        /// <summary>
        /// The start ADC calibration operation appears in three versions, V1 to V3, and each has
        /// its own property and interface.
        /// </summary>
        IAudStartAdcCalibrationV1Command StartAdcCalibrationV1 { get; }
        IAudStartAdcCalibrationV2Command StartAdcCalibrationV2 { get; }
        IAudStartAdcCalibrationV3Command StartAdcCalibrationV3 { get; }
        IAudStartAppletV1Command StartAppletV1 { get; }
        IAudStartIndicatorV1Command StartIndicatorV1 { get; }
        IAudStartRealTimeDataV1Command StartRealTimeDataV1 { get; }
        IAudStartStreamV1Command StartStreamV1 { get; }
        IAudStopAppletV1Command StopAppletV1 { get; }
        IAudStopIndicatorV1Command StopIndicatorV1 { get; }
        IAudStopRealTimeDataV1Command StopRealTimeDataV1 { get; }
        IAudStopStreamV1Command StopStreamV1 { get; }
        IAudStopToneV1Command StopToneV1 { get; }
    }
}
