/*
 * Declares a firmware updater. It describes what it installs (target version and encryption type,
 * urgency, label key) and which options it supports (failure recovery, preserving original
 * parameter values, recovery from a failed update). It also exposes its progress steps, its
 * progress and backup events, and the update entry points.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;
using PRINOZO.FCP.Programmers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public interface IFirmwareUpdater
    {
        UpdateUrgency Urgency { get; }
        string LabelStringKey { get; }
        FirmwareVersion TargetFirmwareVersion { get; }
        FirmwareEncryptionType TargetFirmwareEncryptionType { get; }
        bool IsFailureRecoverySupported { get; }
        bool PreserveOriginalParameterValues { get; }
        bool IsRecoveryFromFailedUpdate { get; }
        /// <summary>
        /// This property is settable here, and IFirmwareUpdateState also holds a settable
        /// FittingSessionType of the same type.
        /// </summary>
        FCP.Protocols.SSI.Wired.Commands.FittingSessionType FittingSessionType { get; set; }
        event EventHandler<FirmwareUpdateProgressEventArgs> ProgressChanged;
        event EventHandler<DeviceBackupCreatedEventArgs> DeviceBackupCreated;
        IReadOnlyList<FirmwareUpdateProgress> ProgressSteps { get; }
        DeviceAddress MainDeviceAddress { get; }
        DeviceAddress RecoveryDeviceAddress { get; }
        /// <summary>
        /// Both methods address steps by a type parameter constrained to IFirmwareUpdateStep, and
        /// ReplaceStep reports its outcome as a bool.
        /// </summary>
        TUpdateStep GetUpdateStep<TUpdateStep>() where TUpdateStep : IFirmwareUpdateStep;
        bool ReplaceStep<TReplacement>(TReplacement replacementStep) where TReplacement : IFirmwareUpdateStep;
        /// <summary>
        /// The update comes in a blocking form and a task-returning form that take the same four
        /// arguments.
        /// </summary>
        void UpdateFirmwareAndDisposeDeviceConnection( IProgrammerConnection programmerConnection, IProgrammableDevice programmableDevice, IDeviceConnection deviceConnection, IReadOnlyCollection<ParameterIdentifier> parametersToBackup);
        Task UpdateFirmwareAndDisposeDeviceConnectionAsync( IProgrammerConnection programmerConnection, IProgrammableDevice programmableDevice, IDeviceConnection deviceConnection, IReadOnlyCollection<ParameterIdentifier> parametersToBackup);
    }
}
