/*
 * Gives callers one object from which each Piccolo RF command can be reached as a property,
 * building each command object on demand rather than up front. The constructor only stores a
 * protocol version, a command processor, a set of RF capability numbers and a logger; it neither
 * sends nor builds anything. Each property hands its own backing field and a factory to
 * ThreadSafe.LazyInit, and the factory passes the stored processor, capability set and logger into
 * the matching command class. Every command built by one instance therefore shares those same
 * three objects, and only the GetControlFlagsV1 command also receives the protocol version. No
 * call order is needed: any property may be read first, and reading one never builds another.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.FCP.Programmers;
    using Common.Logging;
    using PRINOZO.FCP.Programmers.Connection;
    using Common.Parameters.MemoryModel;
    using Common.Extensions.System;
    
    /// <summary>
    /// Implements IRfSubsystem as a holder of fifty-two command slots, one per property. Beyond
    /// those slots and the four constructor arguments it keeps no state. After construction it
    /// never reads or changes those four objects itself; it only forwards them to command
    /// constructors.
    /// </summary>
    internal class RfSubsystem : IRfSubsystem
    {
        /// <summary>
        /// Read by only one member, the GetControlFlagsV1 factory, which is the single command
        /// constructor here that takes a version.
        /// </summary>
        private readonly Version _protocolVersion;
        /// <summary>
        /// The same processor reference goes into every command this class creates, so all of them
        /// share one processor object supplied by the caller.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Set of integer capability codes handed on as the same reference to every command. This
        /// class neither inspects nor modifies it, so any check against these codes happens inside
        /// the command classes.
        /// </summary>
        private readonly ISet<int> _rfCapabilities;
        /// <summary>
        /// Passed through unchanged to each command; this class writes no log entries of its own.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        
        /// <summary>
        /// These backing slots start as null. They are not readonly because each is passed by ref
        /// to ThreadSafe.LazyInit, and C# allows a readonly field to be passed by ref only inside a
        /// constructor. Each slot belongs to exactly one property below, and suffixed variants such
        /// as V1, V1a and V2 get separate slots and therefore separate objects.
        /// </summary>
        private IRfClearBleFaultLogV1Command _clearBleFaultLogV1Command;
        private IRfClearBondKeysV1Command _clearBondKeysV1Command;
        private IRfCreateAuracastSyncV1Command _createAuracastSyncV1Command;
        private IRfDeleteAccessoryV1Command _deleteAccessoryV1Command;
        private IRfDeleteBondedDeviceV1Command _deleteBondedDeviceV1Command;
        private IRfDeleteBroadcastDeviceV1Command _deleteBroadcastDeviceV1Command;
        private IRfDeleteDeviceByUidV1Command _deleteDeviceByUidV1Command;
        private IRfExtendPairableModeV1Command _extendPairableModeV1Command;
        private IRfGetAuracastStatusV1Command _getAuracastStatusV1Command;
        private IRfGetBroadcastDeviceByIndexV1Command _getBroadcastDeviceByIndexV1Command;
        private IRfGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IRfGetClientDeviceUidV1Command _getClientDeviceUidV1Command;
        private IRfGetControlFlagsV1Command _getControlFlagsV1Command;
        private IRfGetControlFlagsV2Command _getControlFlagsV2Command;
        private IRfGetControlFlagsV2aCommand _getControlFlagsV2aCommand;
        private IRfGetStatusV1Command _getStatusV1Command;
        private IRfGetStatusV1aCommand _getStatusV1aCommand;
        private IRfGetStatusV1bCommand _getStatusV1bCommand;
        private IRfGetStatusV1cCommand _getStatusV1cCommand;
        private IRfInjectMessageV1Command _injectMessageV1Command;
        private IRfNoOpV1Command _noOpV1Command;
        private IRfPhy2MbpsEnableV1Command _phy2MbpsEnableV1Command;
        private IRfReadIsoStatsLogV1Command _readIsoStatsLogV1Command;
        private IRfReadMacAddressV1Command _readMacAddressV1Command;
        private IRfResetIsoStatsLogV1Command _resetIsoStatsLogV1Command;
        private IRfRetrieveTestStatsV2Command _retrieveTestStatsV2Command;
        private IRfSetClientDeviceToTrackV1Command _setClientDeviceToTrackV1Command;
        private IRfSetControlFlagsV1Command _setControlFlagsV1Command;
        private IRfSetControlFlagsV2Command _setControlFlagsV2Command;
        private IRfSetControlFlagsV2aCommand _setControlFlagsV2aCommand;
        private IRfSetFrontEndModeV1Command _setFrontEndModeV1Command;
        private IRfSetHighSpeedModeV1Command _setHighSpeedModeV1Command;
        private IRfSetStatsControlV1Command _setStatsControlV1Command;
        private IRfStart2MbpsLeReceiverTestV2Command _start2MbpsLeReceiverTestV2Command;
        private IRfStart2MbpsLeTransmitterTestV2Command _start2MbpsLeTransmitterTestV2Command;
        private IRfStart2MbpsLeTransmitterTestV3Command _start2MbpsLeTransmitterTestV3Command;
        private IRfStart2MbpsModulatedTransmitSweepV3Command _start2MbpsModulatedTransmitSweepV3Command;
        private IRfStartAuracastScanV1Command _startAuracastScanV1Command;
        private IRfStartCrystalTrimTestV1Command _startCrystalTrimTestV1Command;
        private IRfStartCwSweepTestV2Command _startCwSweepTestV2Command;
        private IRfStartCwTransmitTestV1Command _startCwTransmitTestV1Command;
        private IRfStartE2eAdvertisingChannelTestV1Command _startE2eAdvertisingChannelTestV1Command;
        private IRfStartE2eDataChannelTestV1Command _startE2eDataChannelTestV1Command;
        private IRfStartLeAdvertisementOverrideTestV1Command _startLeAdvertisementOverrideTestV1Command;
        private IRfStartMfiTestV2Command _startMfiTestV2Command;
        private IRfStartRetrieveConnectionRssiValuesV1Command _startRetrieveConnectionRssiValuesV1Command;
        private IRfStartRetrieveRssiV2Command _startRetrieveRssiV2Command;
        private IRfStartSingleChannelRssiTestV1Command _startSingleChannelRssiTestV1Command;
        private IRfStartTestV2Command _startTestV2Command;
        private IRfStopAuracastScanV1Command _stopAuracastScanV1Command;
        private IRfStopE2eTestV2Command _stopE2eTestV2Command;
        private IRfWriteMacAddressV1Command _writeMacAddressV1Command;
        
        /// <summary>
        /// Stores the four arguments exactly as given, with no null or range checks and no command
        /// construction, so creating a subsystem stays cheap however many commands it exposes.
        /// Whatever the arguments hold is first used when a command's factory runs.
        /// </summary>
        public RfSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> rfCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _rfCapabilities = rfCapabilities;
            _logger = logger;
        }
        
        /// <summary>
        /// This pattern repeats in every property below. The lambda reads _commandProcessor,
        /// _rfCapabilities and _logger from this instance when it runs, and because it captures
        /// this, a new delegate is created on each read of the property. The factory's result must
        /// fit the interface type of the field passed by ref, so changing a command class means
        /// keeping its type assignable to that field.
        /// </summary>
        public IRfClearBleFaultLogV1Command ClearBleFaultLogV1 => ThreadSafe.LazyInit(ref _clearBleFaultLogV1Command, () => new RfClearBleFaultLogV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfClearBondKeysV1Command ClearBondKeysV1 => ThreadSafe.LazyInit(ref _clearBondKeysV1Command, () => new RfClearBondKeysV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfCreateAuracastSyncV1Command CreateAuracastSyncV1 => ThreadSafe.LazyInit(ref _createAuracastSyncV1Command, () => new RfCreateAuracastSyncV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfDeleteAccessoryV1Command DeleteAccessoryV1 => ThreadSafe.LazyInit(ref _deleteAccessoryV1Command, () => new RfDeleteAccessoryV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfDeleteBondedDeviceV1Command DeleteBondedDeviceV1 => ThreadSafe.LazyInit(ref _deleteBondedDeviceV1Command, () => new RfDeleteBondedDeviceV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfDeleteBroadcastDeviceV1Command DeleteBroadcastDeviceV1 => ThreadSafe.LazyInit(ref _deleteBroadcastDeviceV1Command, () => new RfDeleteBroadcastDeviceV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// Each delete command has its own slot and class, so building DeleteDeviceByUidV1 leaves
        /// the bonded, broadcast and accessory delete slots untouched.
        /// </summary>
        public IRfDeleteDeviceByUidV1Command DeleteDeviceByUidV1 => ThreadSafe.LazyInit(ref _deleteDeviceByUidV1Command, () => new RfDeleteDeviceByUidV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfExtendPairableModeV1Command ExtendPairableModeV1 => ThreadSafe.LazyInit(ref _extendPairableModeV1Command, () => new RfExtendPairableModeV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetAuracastStatusV1Command GetAuracastStatusV1 => ThreadSafe.LazyInit(ref _getAuracastStatusV1Command, () => new RfGetAuracastStatusV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetBroadcastDeviceByIndexV1Command GetBroadcastDeviceByIndexV1 => ThreadSafe.LazyInit(ref _getBroadcastDeviceByIndexV1Command, () => new RfGetBroadcastDeviceByIndexV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new RfGetCapabilitiesV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetClientDeviceUidV1Command GetClientDeviceUidV1 => ThreadSafe.LazyInit(ref _getClientDeviceUidV1Command, () => new RfGetClientDeviceUidV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// This is the only factory that also receives _protocolVersion, passed as the first
        /// argument. The V2 and V2a readers on the next lines take no version, so any change to
        /// version handling here reaches this reader alone.
        /// </summary>
        public IRfGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, () => new RfGetControlFlagsV1Command(_protocolVersion, _commandProcessor, _rfCapabilities, _logger));
        public IRfGetControlFlagsV2Command GetControlFlagsV2 => ThreadSafe.LazyInit(ref _getControlFlagsV2Command, () => new RfGetControlFlagsV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetControlFlagsV2aCommand GetControlFlagsV2a => ThreadSafe.LazyInit(ref _getControlFlagsV2aCommand, () => new RfGetControlFlagsV2aCommand(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// GetStatusV1 through GetStatusV1c each own a slot, so reading GetStatusV1a never builds
        /// or reuses the V1 object. The same holds for the V1, V2 and V2a control-flag readers and
        /// setters.
        /// </summary>
        public IRfGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new RfGetStatusV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetStatusV1aCommand GetStatusV1a => ThreadSafe.LazyInit(ref _getStatusV1aCommand, () => new RfGetStatusV1aCommand(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetStatusV1bCommand GetStatusV1b => ThreadSafe.LazyInit(ref _getStatusV1bCommand, () => new RfGetStatusV1bCommand(_commandProcessor, _rfCapabilities, _logger));
        public IRfGetStatusV1cCommand GetStatusV1c => ThreadSafe.LazyInit(ref _getStatusV1cCommand, () => new RfGetStatusV1cCommand(_commandProcessor, _rfCapabilities, _logger));
        public IRfInjectMessageV1Command InjectMessageV1 => ThreadSafe.LazyInit(ref _injectMessageV1Command, () => new RfInjectMessageV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, () => new RfNoOpV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfPhy2MbpsEnableV1Command Phy2MbpsEnableV1 => ThreadSafe.LazyInit(ref _phy2MbpsEnableV1Command, () => new RfPhy2MbpsEnableV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfReadIsoStatsLogV1Command ReadIsoStatsLogV1 => ThreadSafe.LazyInit(ref _readIsoStatsLogV1Command, () => new RfReadIsoStatsLogV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// ReadMacAddressV1 and WriteMacAddressV1 at the end of the list are built independently,
        /// and this class keeps no address between them.
        /// </summary>
        public IRfReadMacAddressV1Command ReadMacAddressV1 => ThreadSafe.LazyInit(ref _readMacAddressV1Command, () => new RfReadMacAddressV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfResetIsoStatsLogV1Command ResetIsoStatsLogV1 => ThreadSafe.LazyInit(ref _resetIsoStatsLogV1Command, () => new RfResetIsoStatsLogV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfRetrieveTestStatsV2Command RetrieveTestStatsV2 => ThreadSafe.LazyInit(ref _retrieveTestStatsV2Command, () => new RfRetrieveTestStatsV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfSetClientDeviceToTrackV1Command SetClientDeviceToTrackV1 => ThreadSafe.LazyInit(ref _setClientDeviceToTrackV1Command, () => new RfSetClientDeviceToTrackV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// The V1 control-flag setter is built with the three-argument form, without the protocol
        /// version, unlike its reader GetControlFlagsV1 above. The V2 and V2a setters on the next
        /// lines also take no version.
        /// </summary>
        public IRfSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, () => new RfSetControlFlagsV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfSetControlFlagsV2Command SetControlFlagsV2 => ThreadSafe.LazyInit(ref _setControlFlagsV2Command, () => new RfSetControlFlagsV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfSetControlFlagsV2aCommand SetControlFlagsV2a => ThreadSafe.LazyInit(ref _setControlFlagsV2aCommand, () => new RfSetControlFlagsV2aCommand(_commandProcessor, _rfCapabilities, _logger));
        public IRfSetFrontEndModeV1Command SetFrontEndModeV1 => ThreadSafe.LazyInit(ref _setFrontEndModeV1Command, () => new RfSetFrontEndModeV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfSetHighSpeedModeV1Command SetHighSpeedModeV1 => ThreadSafe.LazyInit(ref _setHighSpeedModeV1Command, () => new RfSetHighSpeedModeV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfSetStatsControlV1Command SetStatsControlV1 => ThreadSafe.LazyInit(ref _setStatsControlV1Command, () => new RfSetStatsControlV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// The 2 Mbps LE test commands of versions V2 and V3 are separate classes with separate
        /// slots, so the V2 and V3 transmitter tests never share an instance.
        /// </summary>
        public IRfStart2MbpsLeReceiverTestV2Command Start2MbpsLeReceiverTestV2 => ThreadSafe.LazyInit(ref _start2MbpsLeReceiverTestV2Command, () => new RfStart2MbpsLeReceiverTestV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStart2MbpsLeTransmitterTestV2Command Start2MbpsLeTransmitterTestV2 => ThreadSafe.LazyInit(ref _start2MbpsLeTransmitterTestV2Command, () => new RfStart2MbpsLeTransmitterTestV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStart2MbpsLeTransmitterTestV3Command Start2MbpsLeTransmitterTestV3 => ThreadSafe.LazyInit(ref _start2MbpsLeTransmitterTestV3Command, () => new RfStart2MbpsLeTransmitterTestV3Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStart2MbpsModulatedTransmitSweepV3Command Start2MbpsModulatedTransmitSweepV3 => ThreadSafe.LazyInit(ref _start2MbpsModulatedTransmitSweepV3Command, () => new RfStart2MbpsModulatedTransmitSweepV3Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// StartAuracastScanV1 and StopAuracastScanV1 are built independently. Holding one does not
        /// build the other, and this class does not track whether a scan is running.
        /// </summary>
        public IRfStartAuracastScanV1Command StartAuracastScanV1 => ThreadSafe.LazyInit(ref _startAuracastScanV1Command, () => new RfStartAuracastScanV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartCrystalTrimTestV1Command StartCrystalTrimTestV1 => ThreadSafe.LazyInit(ref _startCrystalTrimTestV1Command, () => new RfStartCrystalTrimTestV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartCwSweepTestV2Command StartCwSweepTestV2 => ThreadSafe.LazyInit(ref _startCwSweepTestV2Command, () => new RfStartCwSweepTestV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartCwTransmitTestV1Command StartCwTransmitTestV1 => ThreadSafe.LazyInit(ref _startCwTransmitTestV1Command, () => new RfStartCwTransmitTestV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartE2eAdvertisingChannelTestV1Command StartE2eAdvertisingChannelTestV1 => ThreadSafe.LazyInit(ref _startE2eAdvertisingChannelTestV1Command, () => new RfStartE2eAdvertisingChannelTestV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartE2eDataChannelTestV1Command StartE2eDataChannelTestV1 => ThreadSafe.LazyInit(ref _startE2eDataChannelTestV1Command, () => new RfStartE2eDataChannelTestV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartLeAdvertisementOverrideTestV1Command StartLeAdvertisementOverrideTestV1 => ThreadSafe.LazyInit(ref _startLeAdvertisementOverrideTestV1Command, () => new RfStartLeAdvertisementOverrideTestV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// Like every test starter in this group, the command is only constructed here; no test is
        /// started until a member of the returned command is invoked.
        /// </summary>
        public IRfStartMfiTestV2Command StartMfiTestV2 => ThreadSafe.LazyInit(ref _startMfiTestV2Command, () => new RfStartMfiTestV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartRetrieveConnectionRssiValuesV1Command StartRetrieveConnectionRssiValuesV1 => ThreadSafe.LazyInit(ref _startRetrieveConnectionRssiValuesV1Command, () => new RfStartRetrieveConnectionRssiValuesV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartRetrieveRssiV2Command StartRetrieveRssiV2 => ThreadSafe.LazyInit(ref _startRetrieveRssiV2Command, () => new RfStartRetrieveRssiV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartSingleChannelRssiTestV1Command StartSingleChannelRssiTestV1 => ThreadSafe.LazyInit(ref _startSingleChannelRssiTestV1Command, () => new RfStartSingleChannelRssiTestV1Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStartTestV2Command StartTestV2 => ThreadSafe.LazyInit(ref _startTestV2Command, () => new RfStartTestV2Command(_commandProcessor, _rfCapabilities, _logger));
        public IRfStopAuracastScanV1Command StopAuracastScanV1 => ThreadSafe.LazyInit(ref _stopAuracastScanV1Command, () => new RfStopAuracastScanV1Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// StopE2eTestV2 is a V2 command while the end-to-end start commands above are V1. This
        /// class pairs nothing by version, so the caller picks each variant itself.
        /// </summary>
        public IRfStopE2eTestV2Command StopE2eTestV2 => ThreadSafe.LazyInit(ref _stopE2eTestV2Command, () => new RfStopE2eTestV2Command(_commandProcessor, _rfCapabilities, _logger));
        /// <summary>
        /// This is the last of the fifty-two properties. Adding a command means adding a field to
        /// the slot list and a property built the same way here, so that each field still pairs
        /// with exactly one property.
        /// </summary>
        public IRfWriteMacAddressV1Command WriteMacAddressV1 => ThreadSafe.LazyInit(ref _writeMacAddressV1Command, () => new RfWriteMacAddressV1Command(_commandProcessor, _rfCapabilities, _logger));
    }
}
