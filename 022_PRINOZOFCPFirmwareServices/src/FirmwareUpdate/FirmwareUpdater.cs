/*
 * Runs a firmware update as an ordered series of steps that all read and write one shared
 * IFirmwareUpdateState. The step collection is created lazily from the step provider and creation
 * context, and its dependencies are then resolved. Progress steps, step lookup and step
 * replacement all use that same collection. An update call stores the device and programmer
 * connection in the shared state, lets a bypass service choose the remaining steps, and executes
 * them in order while raising progress; only after all of them succeed does it delete the bypass
 * progress data. Backup notifications from the state are forwarded through DeviceBackupCreated
 * until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public class FirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        private readonly ICategorizedLogger _logger;
        private readonly IFirmwareUpdateState _firmwareUpdateState;
        private readonly UpdateStepCreationContext _stepCreationContext;
        private readonly IStepBypassServiceFactory _bypassServiceFactory;
        private readonly IFirmwareUpdateStepProvider _firmwareUpdateStepProvider;

        /// <summary>
        /// Null until the first read through FirmwareUpdateSteps; after that the same collection is
        /// reused, including any replacements made in it.
        /// </summary>
        private IFirmwareUpdateStepCollection _firmwareUpdateSteps;
        /// <summary>
        /// Cached after the first read of TargetFirmwareEncryptionType, so the target image is
        /// created only once.
        /// </summary>
        private FirmwareEncryptionType? _targetFirmwareEncryptionType;
        /// <summary>
        /// Built from FirmwareUpdateSteps on first access and not rebuilt afterwards, so it
        /// reflects the steps present at that moment.
        /// </summary>
        private IReadOnlyList<FirmwareUpdateProgress> _progressSteps;
        
        private IFirmwareUpdateStepCollection FirmwareUpdateSteps
        {
            get
            {
                if (_firmwareUpdateSteps == null)
                {
                    // Because steps are created on first access, a provider failure surfaces at
                    // the first call that needs them rather than in the constructor.
                    _firmwareUpdateSteps = _firmwareUpdateStepProvider.CreateFirmwareUpdateSteps(_stepCreationContext);
                    if (!_firmwareUpdateSteps.Any())
                    {
                        throw new InvalidOperationException(FormattableString.Invariant(
                            $"The provided {nameof(IFirmwareUpdateStepProvider)} did not create any steps."));
                    }

                    // Dependencies from the creation context are resolved once, immediately after
                    // creation and before any caller can look up or replace a step.
                    DependencyResolver.Resolve(_firmwareUpdateSteps, _stepCreationContext.StepDependencies);
                }

                return _firmwareUpdateSteps;
            }
        }

        public FirmwareUpdater(
            UpdateUrgency urgency,
            string labelStringKey,
            ICategorizedLogger logger, 
            IFirmwareUpdateState firmwareUpdateState,
            UpdateStepCreationContext stepCreationContext,
            IStepBypassServiceFactory bypassServiceFactory,
            IFirmwareUpdateStepProvider firmwareUpdateStepProvider,
            DeviceAddress mainDeviceAddress,
            DeviceAddress recoveryDeviceAddress)
        {
            Urgency = urgency;
            // The context is checked first because the three recovery flags below are copied from
            // it.
            _stepCreationContext = stepCreationContext.ThrowIfNull(nameof(stepCreationContext));
            IsFailureRecoverySupported = _stepCreationContext.IsFailureRecoverySupported;
            IsRecoveryFromFailedUpdate = _stepCreationContext.IsRecoveryFromFailedUpdate;
            PreserveOriginalParameterValues = _stepCreationContext.PreserveOriginalParameterValues;
            _logger = logger.ThrowIfNull(nameof(logger));
            LabelStringKey = labelStringKey.ThrowIfNullOrWhiteSpace(nameof(labelStringKey));
            _firmwareUpdateState = firmwareUpdateState.ThrowIfNull(nameof(firmwareUpdateState));
            _bypassServiceFactory = bypassServiceFactory.ThrowIfNull(nameof(bypassServiceFactory));
            _firmwareUpdateStepProvider = firmwareUpdateStepProvider.ThrowIfNull(nameof(firmwareUpdateStepProvider));
            MainDeviceAddress = mainDeviceAddress;
            RecoveryDeviceAddress = recoveryDeviceAddress;
            // Both addresses are also written into the shared state that every step receives when
            // it executes.
            _firmwareUpdateState.MainDeviceAddress = mainDeviceAddress;
            _firmwareUpdateState.RecoveryDeviceAddress = recoveryDeviceAddress;
            // This subscription lasts until Dispose; until then the state holds a reference to
            // this updater.
            _firmwareUpdateState.DeviceBackupCreated += OnDeviceBackupCreated;
        }
        
        public UpdateUrgency Urgency { get;  }

        public string LabelStringKey { get; }
        
        public FirmwareVersion TargetFirmwareVersion => _stepCreationContext.TargetVersion;

        public FirmwareEncryptionType TargetFirmwareEncryptionType
        {
            get
            {
                // Reading the encryption type requires building the target firmware image from the
                // protocol and global update data paths with the target version.
                if (_targetFirmwareEncryptionType == null)
                {
                    var targetFirmwareImage = _stepCreationContext.TargetFirmwareImageProvider
                        .CreateFirmwareImage(
                            _stepCreationContext.ProtocolDataPath,
                            _stepCreationContext.GlobalFirmwareUpdateDataPath,
                            _stepCreationContext.TargetVersion);
                    _targetFirmwareEncryptionType = targetFirmwareImage.EncryptionType;
                }

                return _targetFirmwareEncryptionType.Value;
            }
        }

        public bool IsFailureRecoverySupported { get; }

        public bool PreserveOriginalParameterValues { get; }

        public bool IsRecoveryFromFailedUpdate { get; }

        public FCP.Protocols.SSI.Wired.Commands.FittingSessionType FittingSessionType
        {
            get => _firmwareUpdateState.FittingSessionType;
            set
            {
                // The state is written only when the value differs, so assigning the current value
                // leaves it untouched.
                if (_firmwareUpdateState.FittingSessionType != value)
                {
                    _firmwareUpdateState.FittingSessionType = value;
                }
            }
        }

        public event EventHandler<FirmwareUpdateProgressEventArgs> ProgressChanged;

        public event EventHandler<DeviceBackupCreatedEventArgs> DeviceBackupCreated;

        public IReadOnlyList<FirmwareUpdateProgress> ProgressSteps
        {
            get
            {
                if (_progressSteps == null) 
                {
                    // Only steps with a Progress value contribute, in collection order; a running
                    // step's ProgressIndex selects an entry from this list when progress is
                    // logged.
                    _progressSteps = FirmwareUpdateSteps
                        .Where(x => x.Progress != null)
                        .Select(x => x.Progress.Value)
                        .ToList();
                }

                return _progressSteps;
            }
        }

        public DeviceAddress MainDeviceAddress { get; }

        public DeviceAddress RecoveryDeviceAddress { get; }

        public TUpdateStep GetUpdateStep<TUpdateStep>() where TUpdateStep : IFirmwareUpdateStep
        {
            return FirmwareUpdateSteps.GetUpdateStep<TUpdateStep>();
        }

        public bool ReplaceStep<TReplacement>(TReplacement replacementStep) where TReplacement : IFirmwareUpdateStep
        {
            return FirmwareUpdateSteps.ReplaceStep(replacementStep);
        }
        
        public void UpdateFirmwareAndDisposeDeviceConnection(
            IProgrammerConnection programmerConnection, 
            IProgrammableDevice programmableDevice,
            IDeviceConnection deviceConnection,
            IReadOnlyCollection<ParameterIdentifier> parametersToBackup)
        {
            // The synchronous form wraps the asynchronous update through AwaitSynchronously.
            UpdateFirmwareAndDisposeDeviceConnectionAsync(
                programmerConnection, 
                programmableDevice,
                deviceConnection, 
                parametersToBackup)
                .AwaitSynchronously();
        }

        public async Task UpdateFirmwareAndDisposeDeviceConnectionAsync(
            IProgrammerConnection programmerConnection, 
            IProgrammableDevice programmableDevice,
            IDeviceConnection deviceConnection,
            IReadOnlyCollection<ParameterIdentifier> parametersToBackup)
        {
            _firmwareUpdateState.ProgrammableDevice = programmableDevice.ThrowIfNull(nameof(programmableDevice));
            _firmwareUpdateState.ProgrammerConnection = programmerConnection.ThrowIfNull(nameof(programmerConnection));
            // The device and programmer connection must be non-null, while the backup parameter
            // list is stored as given.
            _firmwareUpdateState.AdditionalParametersToBackup = parametersToBackup;

            // The bypass service receives the source parameter access and the full step
            // collection, and the loop below runs only the steps it exposes as RemainingSteps.
            var bypassService =
                await _bypassServiceFactory.CreateAsync(_logger, _firmwareUpdateState.SourceParameterAccess, FirmwareUpdateSteps).ConfigureAwait(false);

            foreach (var updateStep in bypassService.RemainingSteps)
            {
                // Progress is reported only for a step that has a progress index and only while
                // ProgressChanged has subscribers. Example: a step with ProgressIndex 2 logs
                // ProgressSteps[2] and raises ProgressChanged with index 2.
                if (updateStep.ProgressIndex != null && ProgressChanged != null)
                {
                    var progressIndex = (int)updateStep.ProgressIndex;
                    _logger.Info("Progress step: {0}", ProgressSteps[progressIndex]);
                    ProgressChanged(this, new FirmwareUpdateProgressEventArgs(progressIndex));
                }

                var timer = Stopwatch.StartNew();
                _logger.Debug(FormattableString.Invariant($"Executing {updateStep.GetType().Name}..."));
                // Steps run strictly one after another against the same shared state, each awaited
                // before the next begins.
                await updateStep.UpdateStep.ExecuteStepAsync(_firmwareUpdateState).ConfigureAwait(false);
                timer.Stop();
                _logger.Info(FormattableString.Invariant(
                    $"{updateStep.GetType().Name} -- took {timer.Elapsed.Minutes}m {timer.Elapsed.Seconds}s."));
                
                // Progress advances only after the step completes; if a step throws, the loop
                // stops there and neither this call nor DeleteProgressData runs.
                bypassService.AdvanceProgress(updateStep);
            }

            // Reached only when every remaining step has finished without throwing.
            bypassService.DeleteProgressData();
        }

        private void OnDeviceBackupCreated(object sender, DeviceBackupCreatedEventArgs args)
        {
            // The original sender is passed on, not this updater.
            DeviceBackupCreated?.Invoke(sender, args);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the event subscription is released here; the injected state and other
                // dependencies are not disposed.
                _firmwareUpdateState.DeviceBackupCreated -= OnDeviceBackupCreated;
            }
        }
    }
}
