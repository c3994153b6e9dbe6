/*
 * Holds the state shared by the update steps: source and target versions, backups, device
 * addresses, connections and up to three parameter accesses. The accesses start as null and are
 * built on demand from the factory delegates given to the constructor. Each create method may be
 * called only once. Preset indices are read lazily from the source access, or from the target
 * access when the source has none. Assigning a non-null device backup raises DeviceBackupCreated
 * with those indices and the target version data, which forces the lazy read if it has not
 * happened yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public class FirmwareUpdateStepsState : IFirmwareUpdateState
    {
        private readonly Func<IMemoryBlockAndParameterAccess> _targetParameterAccessCreator;
        private readonly Func<IMemoryBlockAndParameterAccess> _sourceParameterAccessCreator;
        private readonly Func<IMemoryBlockAndParameterAccess> _lizardBrainParameterAccessCreator;
        private IReadOnlyList<int> _availablePresetIndices;
        private DigitalInstrumentValues _deviceBackup;

        public FirmwareUpdateStepsState(FirmwareVersion sourceVersion, FirmwareVersion targetVersion,
            FirmwareConfigurationVersion targetConfigurationVersion, ILogicalParameterInterfaceVersion targetLogicalParameterInterfaceVersion,
            Func<IMemoryBlockAndParameterAccess> lizardBrainParameterAccessCreator, 
            Func<IMemoryBlockAndParameterAccess> sourceParameterAccessCreator, 
            Func<IMemoryBlockAndParameterAccess> targetParameterAccessCreator)
        {
            // The versions and the source and target factories are null-checked here; the logical
            // parameter interface version and the LizardBrain factory may be null.
            SourceVersion = sourceVersion.ThrowIfNull("sourceVersion");
            TargetVersion = targetVersion.ThrowIfNull("targetVersion");
            _lizardBrainParameterAccessCreator = lizardBrainParameterAccessCreator;
            TargetConfigurationVersion = targetConfigurationVersion.ThrowIfNull("targetConfigurationVersion");
            TargetLogicalParameterInterfaceVersion = targetLogicalParameterInterfaceVersion;
            _targetParameterAccessCreator = targetParameterAccessCreator.ThrowIfNull("targetParameterAccessCreator");
            _sourceParameterAccessCreator = sourceParameterAccessCreator.ThrowIfNull("sourceParameterAccessCreator");
        }

        public FirmwareVersion SourceVersion { get; }

        public FirmwareVersion TargetVersion { get; }

        public IReadOnlyList<int> AvailablePresetIndices
        {
            get
            {
                // The value is computed only once. Whatever comes back, even an empty list, is
                // kept and never re-read, so reading this before the accesses exist fixes it as
                // empty.
                if (_availablePresetIndices == null)
                {
                    // it may only be valid to read these from one access point, this is
                    // following the rules set by the original firmware client code
                    _availablePresetIndices = ((IAvailablePresetIndicesProvider)SourceParameterAccess)?.AvailablePresetIndices ?? new List<int>();

                    // If the source reports no indices, the target's list is used instead; if the
                    // source reports any, the target is never asked.
                    if (!_availablePresetIndices.Any())
                    {
                        _availablePresetIndices = ((IAvailablePresetIndicesProvider)TargetParameterAccess)?.AvailablePresetIndices ?? new List<int>();
                    }
                }

                return _availablePresetIndices;
            }
        }

        public DigitalInstrumentValues DeviceBackup
        {
            get { return _deviceBackup; }

            set
            {
                _deviceBackup = value;

                // Assigning null stores the null but raises no event.
                if (_deviceBackup != null)
                {
                    DeviceBackupCreated?.Invoke(this, new DeviceBackupCreatedEventArgs(_deviceBackup, AvailablePresetIndices, TargetConfigurationVersion, TargetLogicalParameterInterfaceVersion));
                }
            }
        }

        public event EventHandler<DeviceBackupCreatedEventArgs> DeviceBackupCreated;

        public DigitalInstrumentValues PreInitializationDeviceSettings { get; set; }

        public FirmwareConfigurationVersion TargetConfigurationVersion { get; }

        public ILogicalParameterInterfaceVersion TargetLogicalParameterInterfaceVersion { get; }

        public DigitalInstrumentValues LizardBrainInstrumentValues { get; set; }

        public BufferSegmentCollection TargetImageDataOverwrittenByLizardBrain { get; set; }

        public IParameterSetValueProvider ParameterSetValueProvider { get; set; }

        public IMemoryBlockAndParameterAccess LizardBrainParameterAccess { get; private set; }

        public IMemoryBlockAndParameterAccess SourceParameterAccess { get; private set; }

        public IMemoryBlockAndParameterAccess TargetParameterAccess { get; private set; }

        public IProgrammableDevice ProgrammableDevice { get; set; }

        public IProgrammerConnection ProgrammerConnection { get; set; }

        public FittingSessionType FittingSessionType { get; set; } = FittingSessionType.NormalFirmwareUpdate;

        public IReadOnlyCollection<ParameterIdentifier> AdditionalParametersToBackup { get; set; }

        public DeviceAddress MainDeviceAddress { get; set; }

        public DeviceAddress RecoveryDeviceAddress { get; set; }

        public void CreateSourceParameterAccess()
        {
            // Only one source access is ever created; a second call finds the property set and
            // throws InvalidOperationException.
            if (SourceParameterAccess == null)
            {
                SourceParameterAccess = _sourceParameterAccessCreator();
            }
            else
            {
                throw new InvalidOperationException($"{nameof(CreateSourceParameterAccess)} should only be called once.");
            }
        }

        public void CreateLizardBrainParameterAccess()
        {
            if (LizardBrainParameterAccess == null)
            {
                // With a null LizardBrain factory the property stays null, so the once-only check
                // will not reject a later call.
                LizardBrainParameterAccess = _lizardBrainParameterAccessCreator?.Invoke();
            }
            else
            {
                throw new InvalidOperationException($"{nameof(CreateLizardBrainParameterAccess)} should only be called once, and only after all firmware images have been loaded.");
            }
        }

        public void CreateTargetParameterAccess()
        {
            if (TargetParameterAccess == null)
            {
                // If the factory returns null, the property stays null and a later call is not
                // rejected.
                TargetParameterAccess = _targetParameterAccessCreator?.Invoke();
            }
            else
            {
                throw new InvalidOperationException($"{nameof(CreateTargetParameterAccess)} should only be called once, and only after all target firmware images have been loaded.");
            }
        }
    }
}
