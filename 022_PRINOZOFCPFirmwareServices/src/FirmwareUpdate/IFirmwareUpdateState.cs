/*
 * Declares the state a firmware update shares across its parts. It covers the source and target
 * firmware versions, the target configuration and logical parameter interface versions, and the
 * available preset indices. It also holds the device, the programmer connection, the fitting
 * session type, the main and recovery addresses, and several snapshots of instrument values.
 * DeviceBackup can be set, and DeviceBackupCreated is its event.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Collections.Generic;
using System.Linq;
using System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public interface IFirmwareUpdateState
    {
        FirmwareVersion SourceVersion { get; }
        FirmwareVersion TargetVersion { get; }
        IReadOnlyList<int> AvailablePresetIndices { get; }
        DigitalInstrumentValues DeviceBackup { get; set; }
        event EventHandler<DeviceBackupCreatedEventArgs> DeviceBackupCreated;
        DigitalInstrumentValues PreInitializationDeviceSettings { get; set; }
        FirmwareConfigurationVersion TargetConfigurationVersion { get; }
        ILogicalParameterInterfaceVersion TargetLogicalParameterInterfaceVersion { get; }
        DigitalInstrumentValues LizardBrainInstrumentValues { get; set; }
        BufferSegmentCollection TargetImageDataOverwrittenByLizardBrain { get; set; }
        IParameterSetValueProvider ParameterSetValueProvider { get; set; }
        IMemoryBlockAndParameterAccess LizardBrainParameterAccess { get; }
        IMemoryBlockAndParameterAccess SourceParameterAccess { get; }
        IMemoryBlockAndParameterAccess TargetParameterAccess { get; }
        IProgrammableDevice ProgrammableDevice { get; set; }
        IProgrammerConnection ProgrammerConnection { get; set; }
        FittingSessionType FittingSessionType { get; set; }
        IReadOnlyCollection<ParameterIdentifier> AdditionalParametersToBackup { get; set; }
        DeviceAddress MainDeviceAddress { get; set; }
        DeviceAddress RecoveryDeviceAddress { get; set; }
        /// <summary>
        /// There is one Create method for each get-only parameter access above: source, LizardBrain
        /// and target. The interface offers no other way to set those accesses.
        /// </summary>
        void CreateSourceParameterAccess();
        void CreateLizardBrainParameterAccess();
        void CreateTargetParameterAccess();
    }
}
