using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Communications.TasksAndTaskRunner;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate
{
    /// <summary>
    /// Creates the individual firmware update tasks, each based on the service set through
    /// SetFirmwareUpdateService.
    /// </summary>
    public interface IFirmwareUpdateTaskFactory
    {
        /// <summary>
        /// Indicates whether the dependencies the tasks need are in place. Check this before
        /// requesting any task.
        /// </summary>
        bool DependenciesSatisfied { get; }

        /// <summary>
        /// Sets the firmware update service used by this instance.
        /// </summary>
        /// <param name="firmwareUpdateService">The firmware update service to use.</param>
        void SetFirmwareUpdateService(IDeviceFirmwareUpdateService firmwareUpdateService);

        /// <summary>
        /// Returns a value tuple of TResultA and TResultB, when successful, where
        /// TResultA is a value of the type <see cref="DfuStatesV1"/>
        /// and TResultB is a value of the type <see cref="DfuErrors"/>
        /// </summary>
        /// <returns>TaskWithCallback(DfuStatesV1, DfuErrors)</returns>
        ICommunicationsTask<(DfuStatesV1, DfuErrors)> GetFirmwareUpdateStatusTask();

        /// <summary>
        /// Resets the aid causing it to reboot into bootloader mode to prepare for its
        /// firmware to be updated.
        /// </summary>
        /// <returns>ITaskDFU</returns>
        ITaskDFU GetResetAidTask();

        /// <summary>
        /// Transfers application firmware packages to the bootloader.
        /// </summary>
        /// <param name="restartFromBeginning">Restarts raw/differential packages to return -1 each instead of the normal check for raw.</param>
        /// <param name="alreadyObservedNvmWriteError">Indicates whether this task has previously observed a NVM write error and can retry transferring anyway.</param>        
        /// <param name="allowDifferentialDfu">Allows to opt into or opt out of DFU differential mode, which defaults to true.</param>
        /// <returns>ITaskDFU</returns>
        ITaskDFU GetTransferApplicationPackagesTask(bool restartFromBeginning = false, bool allowDifferentialDfu = true, bool alreadyObservedNvmWriteError = false);

        /// <summary>
        /// Attempts to initiate the image switch and when the image switch is
        /// confirmed, attempts to initialize and reconnect to the hearing aid.
        /// </summary>
        /// <param name="imageConfirmationComplete">Callback delegate that is used to detect when the image confirmation is complete.</param>
        /// <returns>ITaskDFU</returns>
        ITaskDFU GetSwitchImageAndReconnectTask(Func<bool> imageConfirmationComplete);

        /// <summary>
        /// Attempts to confirm the image of the hearing aid after it has been
        /// switched to the newly updated firmware.
        /// </summary>
        /// <returns>ITaskDFUBinauralFirmwareImageConfirmation</returns>
        ITaskDFUBinauralFirmwareImageConfirmation GetImageConfirmationTask();
    }
}
