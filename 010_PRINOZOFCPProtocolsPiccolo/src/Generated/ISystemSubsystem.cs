/*
 * Gathers the system group's commands as read-only properties, one property per command interface,
 * so callers reach a command through this subsystem. The interface is partial and declared in two
 * parts: the first holds the memory, echo, timing and reboot commands together with three
 * task-returning helpers, and the second holds the rest. Several commands exist in more than one
 * version, such as V1, V1a and V1b, and each version has its own property and interface, so the
 * caller picks the version by property name. The helpers take or return plain values instead of
 * command objects.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public partial interface ISystemSubsystem
    {
        ISysCheckMemoryV1Command CheckMemoryV1 { get; }

        ISysCopyMemoryV1Command CopyMemoryV1 { get; }

        ISysEchoV1Command EchoV1 { get; }

        ISysEraseMemoryV1Command EraseMemoryV1 { get; }

        ISysGetTimestampV1Command GetTimestampV1 { get; }

        ISysGetUpTimeV1Command GetUpTimeV1 { get; }

        ISysReadMemoryV1Command ReadMemoryV1 { get; }

        ISysRebootV1Command RebootV1 { get; }

        /// <summary>
        /// This is the write command whose factory yields a sequence of commands for one write, not
        /// a single command.
        /// </summary>
        ISysWriteMemoryV1Command WriteMemoryV1 { get; }

        /// <summary>
        /// Answers for one MemoryTargetIdsV1 value with a plain bool instead of exposing a command
        /// object.
        /// </summary>
        Task<bool> IsMemoryTargetAvailableAsync(
            MemoryTargetIdsV1 memory);

        /// <summary>
        /// Takes the secret key as a mutable byte array, unlike the read-only byte lists the write
        /// commands take, and returns no result. AuthenticateV1 in the second part is a separate
        /// command property.
        /// </summary>
        Task AuthenticateAsync(
            byte[] secretKey);

        /// <summary>
        /// Reduces the power state to a single bool. GetBatteryStatusV1 is still available as a
        /// command property.
        /// </summary>
        Task<bool> IsOnBatteryPowerAsync();
    }

    public partial interface ISystemSubsystem
    {
        ISysAuthenticateV1Command AuthenticateV1 { get; }

        ISysClearExceptionV1Command ClearExceptionV1 { get; }

        ISysControlLedV1Command ControlLedV1 { get; }

        ISysDelayV1Command DelayV1 { get; }

        ISysExecTestCmdV1Command ExecTestCmdV1 { get; }

        ISysGetAuthenticationChallengeV1Command GetAuthenticationChallengeV1 { get; }

        ISysGetBatteryStatusV1Command GetBatteryStatusV1 { get; }

        ISysGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        ISysGetControlFlagsV1Command GetControlFlagsV1 { get; }

        /// <summary>
        /// The V1 and V1a control flags reads are separate properties with separate interfaces, so
        /// code written against one does not move to the other by itself.
        /// </summary>
        ISysGetControlFlagsV1aCommand GetControlFlagsV1a { get; }

        ISysGetDateTimeV1Command GetDateTimeV1 { get; }

        ISysGetDeviceManufacturingDataIdCapabilitiesV1Command GetDeviceManufacturingDataIdCapabilitiesV1 { get; }

        /// <summary>
        /// The V2 capabilities read for manufacturing data ids is its own property beside the V1
        /// read. This interface does not choose which one a device answers.
        /// </summary>
        ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command GetDeviceManufacturingDataIdV2CapabilitiesV1 { get; }

        ISysGetLedFunctionCapabilitiesV1Command GetLedFunctionCapabilitiesV1 { get; }

        ISysGetLedPatternCapabilitiesV1Command GetLedPatternCapabilitiesV1 { get; }

        ISysGetLedTypeCapabilitiesV1Command GetLedTypeCapabilitiesV1 { get; }

        ISysGetLedTypesV1Command GetLedTypesV1 { get; }

        ISysGetMemoryTargetsV1Command GetMemoryTargetsV1 { get; }

        ISysGetPartitionCapabilitiesV1Command GetPartitionCapabilitiesV1 { get; }

        ISysGetPpsMemoryTargetIdCapabilitiesV1Command GetPpsMemoryTargetIdCapabilitiesV1 { get; }

        ISysGetProgrammingModeTimeoutV1Command GetProgrammingModeTimeoutV1 { get; }

        /// <summary>
        /// Like the control flags read, the programming mode timeout read has V1 and V1a properties
        /// side by side.
        /// </summary>
        ISysGetProgrammingModeTimeoutV1aCommand GetProgrammingModeTimeoutV1a { get; }

        ISysGetRebootBootTypeCapabilitiesV1Command GetRebootBootTypeCapabilitiesV1 { get; }

        ISysGetReinitTargetMemoryCapabilitiesV1Command GetReinitTargetMemoryCapabilitiesV1 { get; }

        ISysGetStatusV1Command GetStatusV1 { get; }

        ISysGetVisibleIndicatorFeatureCapabilitiesV1Command GetVisibleIndicatorFeatureCapabilitiesV1 { get; }

        ISysGetWiCrosTxBatteryStatusV1Command GetWiCrosTxBatteryStatusV1 { get; }

        ISysNoOpV1Command NoOpV1 { get; }

        ISysPowerOffV1Command PowerOffV1 { get; }

        ISysProgramMemoryV1Command ProgramMemoryV1 { get; }

        ISysReadI2cV1Command ReadI2cV1 { get; }

        ISysReadI3cV1Command ReadI3cV1 { get; }

        ISysReadPmicAnalogV1Command ReadPmicAnalogV1 { get; }

        ISysReinitV1Command ReinitV1 { get; }

        ISysResetDataLogV1Command ResetDataLogV1 { get; }

        ISysResetTimestampV1Command ResetTimestampV1 { get; }

        ISysResetV1Command ResetV1 { get; }

        ISysSetBootPartitionV1Command SetBootPartitionV1 { get; }

        ISysSetControlFlagsV1Command SetControlFlagsV1 { get; }

        ISysSetControlFlagsV1aCommand SetControlFlagsV1a { get; }

        /// <summary>
        /// The set control flags command comes in three versions, V1, V1a and V1b, and each has its
        /// own property and command interface.
        /// </summary>
        ISysSetControlFlagsV1bCommand SetControlFlagsV1b { get; }

        ISysSetDateTimeV1Command SetDateTimeV1 { get; }

        ISysSetSubsystemV1Command SetSubsystemV1 { get; }

        ISysSetTestModeV1Command SetTestModeV1 { get; }

        ISysSetTestModeV1aCommand SetTestModeV1a { get; }

        /// <summary>
        /// SetTestModeV1b is the version whose command takes SysSetTestModeV1bFlags and a payload
        /// length byte.
        /// </summary>
        ISysSetTestModeV1bCommand SetTestModeV1b { get; }

        ISysStartVisibleIndicatorV1Command StartVisibleIndicatorV1 { get; }

        /// <summary>
        /// Start and stop visible indicator form a pair: start takes a feature and a duration, and
        /// stop takes only the feature.
        /// </summary>
        ISysStopVisibleIndicatorV1Command StopVisibleIndicatorV1 { get; }

        ISysWriteAdcOffsetTrim0Channel0Drive2V1Command WriteAdcOffsetTrim0Channel0Drive2V1 { get; }

        ISysWriteBleMacAddressV1Command WriteBleMacAddressV1 { get; }

        ISysWriteBleRecoveryMacAddressV1Command WriteBleRecoveryMacAddressV1 { get; }

        ISysWriteCalibrateMicrophoneSensitivityCompletedV1Command WriteCalibrateMicrophoneSensitivityCompletedV1 { get; }

        ISysWriteCircuitIdV1Command WriteCircuitIdV1 { get; }

        ISysWriteDeviceManufacturingDataV1Command WriteDeviceManufacturingDataV1 { get; }

        ISysWriteFrontMicAmpGainV1Command WriteFrontMicAmpGainV1 { get; }

        ISysWriteFrontMicDecimationFilterGainV1Command WriteFrontMicDecimationFilterGainV1 { get; }

        ISysWriteI2cV1Command WriteI2cV1 { get; }

        ISysWriteI3cV1Command WriteI3cV1 { get; }

        ISysWriteIdentityResolvingKeyV1Command WriteIdentityResolvingKeyV1 { get; }

        ISysWriteNfmiDeviceIdV1Command WriteNfmiDeviceIdV1 { get; }

        ISysWritePiccoloPrivateUniqueKeyV1Command WritePiccoloPrivateUniqueKeyV1 { get; }

        ISysWriteProvisionedSetIdentityResolvingKeyV1Command WriteProvisionedSetIdentityResolvingKeyV1 { get; }

        ISysWriteRearMicAmpGainV1Command WriteRearMicAmpGainV1 { get; }

        ISysWriteRearMicDecimationFilterGainV1Command WriteRearMicDecimationFilterGainV1 { get; }

        ISysWriteSerialNumberV1Command WriteSerialNumberV1 { get; }

        ISysWriteTelecoilAmpGainV1Command WriteTelecoilAmpGainV1 { get; }

        ISysWriteTelecoilDecimationFilterGainV1Command WriteTelecoilDecimationFilterGainV1 { get; }
    }
}
