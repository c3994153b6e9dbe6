/*
 * Carries the data of a finished device backup as an event payload: the backed-up instrument
 * values, a list of preset indices, and the firmware configuration and logical parameter interface
 * versions the update targets. FirmwareUpdater raises its own DeviceBackupCreated with these
 * arguments unchanged.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public class DeviceBackupCreatedEventArgs : EventArgs
    {
        public DeviceBackupCreatedEventArgs(
            DigitalInstrumentValues backup, 
            IReadOnlyList<int> presetIndices, 
            FirmwareConfigurationVersion targetFirmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion targetLogicalParameterInterfaceVersion)
        {
            // Arguments are stored as given, with no null checks.
            Backup = backup;
            PresetIndices = presetIndices;
            TargetFirmwareConfigurationVersion = targetFirmwareConfigurationVersion;
            TargetLogicalParameterInterfaceVersion = targetLogicalParameterInterfaceVersion;
        }

        public DigitalInstrumentValues Backup { get; }

        public IReadOnlyList<int> PresetIndices { get; }
        
        public FirmwareConfigurationVersion TargetFirmwareConfigurationVersion { get; }
        
        public ILogicalParameterInterfaceVersion TargetLogicalParameterInterfaceVersion { get; }
    }
}
