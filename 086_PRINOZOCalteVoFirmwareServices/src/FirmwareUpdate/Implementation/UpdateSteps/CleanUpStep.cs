/*
 * Ends a firmware update by writing NotInProgress to the device's update status, committing it,
 * then deleting the device backup if a backup service is present; any other status makes
 * AidRequiresFirmwareUpdateFailureRecoveryAsync report that recovery is needed.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
  /// <summary>
  /// Removes backups and stores state values for firmware recovery. Required for process to succeed.
  /// </summary>
  public class CleanUpStep : FirmwareUpdateStepBase
  {
    public override bool CanBeSkippedOnRecovery => false;

    [NeedsDependency(Required = false)]
    private readonly IDeviceBackupService _backupService;

    public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
    {
      var paramSet = updateState.TargetParameterAccess;
      DigitalInstrumentValues values = new DigitalInstrumentValues
      {
        [(ParameterIdentifier)"MDA_FirmwareUpdateStatus"] = FirmwareUpdateState.NotInProgress
      };

      paramSet.WriteValues(values);
      // Committing before the delete means a failed commit throws first, so the backup survives
      // for recovery.
      await updateState.TargetParameterAccess.CommitWritesAsync().ConfigureAwait(false);

      // The optional dependency may be null; then no backup is deleted.
      _backupService?.Delete();
    }

    public override FirmwareUpdateProgress? Progress => FirmwareUpdateProgress.BackupDeleted;
  }
}
