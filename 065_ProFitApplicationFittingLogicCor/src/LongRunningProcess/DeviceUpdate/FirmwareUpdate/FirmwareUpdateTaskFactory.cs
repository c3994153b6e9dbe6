/*
 * Creates firmware-update communication tasks that are all bound to one side, passing each one
 * that side, the logger and, where needed, the update service and flags fixed at construction. The
 * side and flags are set once in the constructor, while the update service is supplied later
 * through SetFirmwareUpdateService, and DependenciesSatisfied reports whether that has happened.
 * The status and reset tasks can be created at any time, but the transfer, switch-image and
 * confirmation tasks throw InvalidOperationException until the service has been set.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate
{
    internal class FirmwareUpdateTaskFactory : IFirmwareUpdateTaskFactory
    {
        private readonly Side _side;
        private readonly bool _isBinauralUpdate;
        private readonly bool _isSourceFirmwareVulnerableToDifferentialDfuBugs;
        private readonly IBasicLog _logger;
        /// <summary>
        /// Not readonly because it is assigned after construction by SetFirmwareUpdateService, and
        /// it stays null until then.
        /// </summary>
        private IDeviceFirmwareUpdateService _firmwareUpdateService;

        /// <summary>
        /// Create and then register this class in the ProFit framework components framework:
        /// AssemblerRegistration.RegisterFirmwareUpdateTaskFactory(factory, side);
        /// </summary>
        public FirmwareUpdateTaskFactory(Side thisSide, bool isBinauralUpdate,
              bool isSourceFirmwareVulnerableToDifferentialDfuBugs,
              IBasicLog logger)
        {
            // Every task this factory builds targets _side, so a factory for an Unknown side is
            // refused up front rather than producing tasks with no side.
            if (thisSide == Side.Unknown)
            {
                throw new ArgumentException("A side of Unknown is invalid");
            }

            _side = thisSide;
            _isBinauralUpdate = isBinauralUpdate;
            _logger = logger.ThrowIfNull(nameof(logger));
            _isSourceFirmwareVulnerableToDifferentialDfuBugs = isSourceFirmwareVulnerableToDifferentialDfuBugs;
        }

        /// <summary>
        /// Lets the component framework check that the service has been injected before any of the
        /// service-dependent getters below are called.
        /// </summary>
        public bool DependenciesSatisfied => _firmwareUpdateService != null;

        public void SetFirmwareUpdateService(IDeviceFirmwareUpdateService firmwareUpdateService)
        {
            _firmwareUpdateService = firmwareUpdateService.ThrowIfNull(nameof(firmwareUpdateService));
        }

        public ICommunicationsTask<(DfuStatesV1, DfuErrors)> GetFirmwareUpdateStatusTask()
        {
            return new TaskDFUGetFirmwareUpdateStatus(_side);
        }

        public ITaskDFU GetResetAidTask()
        {
            return new TaskDFUResetAid(_side, _logger);
        }

        public ITaskDFU GetTransferApplicationPackagesTask(bool restartFromBeginning = false,
              bool allowDifferentialDfu = true, bool alreadyObservedNvmWriteError = false)
        {
            // Guards the tasks that need the update service, failing here rather than inside the
            // created task.
            if (_firmwareUpdateService == null)
            {
                throw new InvalidOperationException("Null IDeviceFirmwareUpdateService in FirmwareUpdateFactory");
            }

            // The vulnerability flag reaches the task only while no NVM write error has been seen:
            // a vulnerable source with alreadyObservedNvmWriteError true passes false, and a
            // non-vulnerable source always passes false.
            return new TaskDFUTransferApplicationPackages(_side, _firmwareUpdateService,
                restartFromBeginning, _logger, allowDifferentialDfu,
                _isSourceFirmwareVulnerableToDifferentialDfuBugs && !alreadyObservedNvmWriteError); 
        }

        public ITaskDFU GetSwitchImageAndReconnectTask(Func<bool> imageConfirmationComplete)
        {
            if (_firmwareUpdateService == null)
            {
                throw new InvalidOperationException("Null IDeviceFirmwareUpdateService in FirmwareUpdateFactory");
            }

            return new TaskDFUSwitchImageAndReconnect(_side, _firmwareUpdateService,
                imageConfirmationComplete, _logger);
        }

        public ITaskDFUBinauralFirmwareImageConfirmation GetImageConfirmationTask()
        {
            if (_firmwareUpdateService == null)
            {
                throw new InvalidOperationException("Null IDeviceFirmwareUpdateService in FirmwareUpdateFactory");
            }
            // Only the service's UpdatePackage is handed over, read at the moment this is called,
            // together with the binaural flag fixed at construction.
            return new TaskDFUBinauralFirmwareImageConfirmation(_side, _firmwareUpdateService.UpdatePackage,
                _isBinauralUpdate, _logger);
        }
    }
}
