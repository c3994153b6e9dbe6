/*
 * Gathers the RF command interfaces into one subsystem, exposing each command version as a
 * read-only property. A caller reaches a command through the subsystem and then uses its async
 * method or CreateCommand. Several versions of a command sit side by side, such as GetStatus V1 to
 * V1c and SetControlFlags V1, V2 and V2a, and the caller picks which one to use. Unlike the
 * command interfaces it lists, this interface carries no ParameterProvider and does not extend
 * IIsSupportedCommand.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using Commands;
    using Devices.Firmware;
    using Common.Parameters.LogicalModel.Attributes;
    using Piccolo.Attributes;

    /// <summary>
    /// This availability attribute takes two extra numeric arguments and the PiccoloMessagingStack
    /// value instead of a single protocol event. Its argument list therefore differs from that of
    /// the command interfaces.
    /// </summary>
    [PiccoloExtension]
    [AvailableOn(FirmwareSupportManager.AllDevicePresetId, 0, 3, Firmware.PiccoloMessagingStack)]
    public interface IRfSubsystem
    {
        /// <summary>
        /// The properties are get-only and ordered alphabetically by command name, and each one
        /// returns one command interface.
        /// </summary>
        IRfClearBleFaultLogV1Command ClearBleFaultLogV1 { get; }

        IRfClearBondKeysV1Command ClearBondKeysV1 { get; }

        IRfCreateAuracastSyncV1Command CreateAuracastSyncV1 { get; }

        IRfDeleteAccessoryV1Command DeleteAccessoryV1 { get; }

        IRfDeleteBondedDeviceV1Command DeleteBondedDeviceV1 { get; }

        IRfDeleteBroadcastDeviceV1Command DeleteBroadcastDeviceV1 { get; }

        IRfDeleteDeviceByUidV1Command DeleteDeviceByUidV1 { get; }

        IRfExtendPairableModeV1Command ExtendPairableModeV1 { get; }

        IRfGetAuracastStatusV1Command GetAuracastStatusV1 { get; }

        IRfGetBroadcastDeviceByIndexV1Command GetBroadcastDeviceByIndexV1 { get; }

        IRfGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        IRfGetClientDeviceUidV1Command GetClientDeviceUidV1 { get; }

        IRfGetControlFlagsV1Command GetControlFlagsV1 { get; }

        IRfGetControlFlagsV2Command GetControlFlagsV2 { get; }

        IRfGetControlFlagsV2aCommand GetControlFlagsV2a { get; }

        IRfGetStatusV1Command GetStatusV1 { get; }

        IRfGetStatusV1aCommand GetStatusV1a { get; }

        IRfGetStatusV1bCommand GetStatusV1b { get; }

        IRfGetStatusV1cCommand GetStatusV1c { get; }

        IRfInjectMessageV1Command InjectMessageV1 { get; }

        IRfNoOpV1Command NoOpV1 { get; }

        IRfPhy2MbpsEnableV1Command Phy2MbpsEnableV1 { get; }

        IRfReadIsoStatsLogV1Command ReadIsoStatsLogV1 { get; }

        IRfReadMacAddressV1Command ReadMacAddressV1 { get; }

        IRfResetIsoStatsLogV1Command ResetIsoStatsLogV1 { get; }
        
        IRfRetrieveTestStatsV2Command RetrieveTestStatsV2 { get; }

        IRfSetClientDeviceToTrackV1Command SetClientDeviceToTrackV1 { get; }

        IRfSetControlFlagsV1Command SetControlFlagsV1 { get; }

        IRfSetControlFlagsV2Command SetControlFlagsV2 { get; }

        IRfSetControlFlagsV2aCommand SetControlFlagsV2a { get; }

        IRfSetFrontEndModeV1Command SetFrontEndModeV1 { get; }

        IRfSetHighSpeedModeV1Command SetHighSpeedModeV1 { get; }

        IRfSetStatsControlV1Command SetStatsControlV1 { get; }

        IRfStart2MbpsLeReceiverTestV2Command Start2MbpsLeReceiverTestV2 { get; }

        /// <summary>
        /// Start2MbpsLeTransmitterTestV2 and V3 are both exposed. Only V3 accepts a power argument,
        /// so code that sets power must go through the V3 property.
        /// </summary>
        IRfStart2MbpsLeTransmitterTestV2Command Start2MbpsLeTransmitterTestV2 { get; }

        IRfStart2MbpsLeTransmitterTestV3Command Start2MbpsLeTransmitterTestV3 { get; }

        IRfStart2MbpsModulatedTransmitSweepV3Command Start2MbpsModulatedTransmitSweepV3 { get; }

        IRfStartAuracastScanV1Command StartAuracastScanV1 { get; }

        IRfStartCrystalTrimTestV1Command StartCrystalTrimTestV1 { get; }

        IRfStartCwSweepTestV2Command StartCwSweepTestV2 { get; }

        IRfStartCwTransmitTestV1Command StartCwTransmitTestV1 { get; }

        IRfStartE2eAdvertisingChannelTestV1Command StartE2eAdvertisingChannelTestV1 { get; }

        IRfStartE2eDataChannelTestV1Command StartE2eDataChannelTestV1 { get; }

        IRfStartLeAdvertisementOverrideTestV1Command StartLeAdvertisementOverrideTestV1 { get; }

        IRfStartMfiTestV2Command StartMfiTestV2 { get; }

        IRfStartRetrieveConnectionRssiValuesV1Command StartRetrieveConnectionRssiValuesV1 { get; }

        IRfStartRetrieveRssiV2Command StartRetrieveRssiV2 { get; }

        IRfStartSingleChannelRssiTestV1Command StartSingleChannelRssiTestV1 { get; }

        /// <summary>
        /// StartTestV2 selects a test by id and passes raw parameter bytes, while the other Start
        /// properties take typed arguments or none.
        /// </summary>
        IRfStartTestV2Command StartTestV2 { get; }

        IRfStopAuracastScanV1Command StopAuracastScanV1 { get; }

        IRfStopE2eTestV2Command StopE2eTestV2 { get; }

        IRfWriteMacAddressV1Command WriteMacAddressV1 { get; }
    }
}
