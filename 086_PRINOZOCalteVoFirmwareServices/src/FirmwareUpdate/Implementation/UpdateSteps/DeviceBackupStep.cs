using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
  /// <summary>
  /// Backs up the device's current values, restoring the backup if one already exists.  After the backup is loaded in memory, actual device backups will be used only
  /// in a failure recovery scenario, i.e. a device that never completed a firmware update or factory reset following a firmware update attempt.
  /// </summary>
  public class DeviceBackupStep : FirmwareUpdateStepBase, IDeviceBackupStep
  {
    [NeedsDependency]
    private readonly ICategorizedLogger _logger;

    private readonly IPreservedData _preservedData;

    [NeedsDependency]
    private readonly IProductUpdatePath _updatePath;

    [NeedsDependency]
    private readonly IDeviceBackupService _backupService;

    [NeedsDependency]
    private readonly IMemoryBankPropertyProvider _memoryBankProperties;

    [NeedsDependency]
    private readonly IMirroringParameterWriter _mirroringParameterWriter;

    private readonly bool _backupFailureRecoveryParameters;

    private readonly ICurrentTimeAccess _currentTimeAccess;

    public static readonly ParameterIdentifier CheckpointParameter = (ParameterIdentifier)"MDA_FirmwareUpdateStatus";

    private static readonly ParameterIdentifier MdaBlock = (ParameterIdentifier)"EEPROM_MDA";
    private static readonly ParameterIdentifier LizardBrainVirtualBlock = (ParameterIdentifier)"EEPROM_LizardBrain";
    private static readonly ParameterIdentifier FittingTimeParameter = (ParameterIdentifier)"MDA_FittingTime";
    private static readonly ParameterIdentifier LizardBrainMdaBlock = (ParameterIdentifier)"EEPROM_LizardBrainMdaBlock";
    private static readonly ParameterIdentifier PowerOnIndicatorEnabled = (ParameterIdentifier)"PowerOnIndicatorEnable";

    public DeviceBackupStep(IPreservedData preservedMainImageData, bool backupFailureRecoveryParameters,
      ICurrentTimeAccess currentTimeAccess = null)
    {
      _preservedData = preservedMainImageData;
      _backupFailureRecoveryParameters = backupFailureRecoveryParameters;
      _currentTimeAccess = currentTimeAccess ?? CurrentTimeAccess.Common;
    }

    public override bool CanBeSkippedOnRecovery => false;

    public override FirmwareUpdateProgress? Progress => FirmwareUpdateProgress.BackingUpDevice;

    public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
    {
      var parameterAccess = updateState.SourceParameterAccess;

      // A backup left by an earlier attempt is reused rather than re-read, because the device may
      // already be partly updated and its current values no longer original.
      if (_backupService?.DeviceBackupExists() == true)
      {
        _logger.Info("Device backup exists. Restoring device backup.");
        updateState.DeviceBackup = RestoreDeviceBackup();

        if (updateState.DeviceBackup != null)
        {
          _logger.Info("Setting fitting time in backup.");
          // Only the fitting time is refreshed in a reused backup; it is written to the mirror and
          // to the source access so both agree with the backup.
          updateState.DeviceBackup[FittingTimeParameter] = new DateTimeOffset(_currentTimeAccess.UtcNow);

          DigitalInstrumentValues fittingTimeUpdate = new DigitalInstrumentValues
          {
            [FittingTimeParameter] = updateState.DeviceBackup[FittingTimeParameter]
          };
          await _mirroringParameterWriter.WriteAndCommitValuesAsync(fittingTimeUpdate).ConfigureAwait(false);
          parameterAccess.WriteValues(fittingTimeUpdate);

          _logger.Info("Not creating a new backup as the old one is considered valid.");
          return;
        }

        // A backup that exists but cannot be read falls through to a fresh backup of the device as
        // it is now.
        _logger.Error("Backup file was found but could not get the data. A new backup will be made of the existing device.");
      }

      DigitalInstrumentValues deviceBackup = new DigitalInstrumentValues(parameterAccess.AvailableSimpleParameterNames.Count());

      IEnumerable<ParameterIdentifier> excludedMemoryBlocks = GetExcludedMemoryBlocks(parameterAccess);

      _logger.Info(() =>
      {
        StringBuilder builder = new StringBuilder();
        if (excludedMemoryBlocks.Count() > 0)
        {
          builder.AppendLine("The following memory blocks have been identified to be excluded from backup:");
          foreach (ParameterIdentifier block in excludedMemoryBlocks)
          {
            builder.AppendLine(block.Name);
          }
        }
        else
        {
          builder.AppendLine("No memory blocks identified to exclude from backup.");
        }

        return builder.ToString();
      });

      // Excluded blocks and the blocks nested inside them are left out; preserved parameters,
      // additional parameters and the power-on indicator are added back by name even if they live
      // in an excluded block.
      IEnumerable<ParameterIdentifier> includedMemoryBlocks =
        parameterAccess.NonVolatileMemoryBlocks.Except(excludedMemoryBlocks);
      HashSet<ParameterIdentifier> parametersToBackup = new HashSet<ParameterIdentifier>();
      parametersToBackup.UnionWith(parameterAccess.ParametersForMemoryBlocks(includedMemoryBlocks));
      parametersToBackup.UnionWith(_preservedData.PreservedParameters);
      if (updateState.AdditionalParametersToBackup != null)
      {
        parametersToBackup.UnionWith(updateState.AdditionalParametersToBackup);
      }

      if (parameterAccess.Contains(PowerOnIndicatorEnabled))
      {
        parametersToBackup.Add(PowerOnIndicatorEnabled);
      }

      _logger.Info("Reading original parameter values from aid.");
      // Only simple parameters the device reports as available are read, so names added from other
      // sources that this device lacks are dropped here.
      parametersToBackup.IntersectWith(parameterAccess.AvailableSimpleParameterNames);

      DigitalInstrumentValues origValues = await parameterAccess.ReadValuesAsync(parametersToBackup)
                                                                .ConfigureAwait(false);
      deviceBackup.AddRange(origValues);

      var fittingTime = new DateTimeOffset(_currentTimeAccess.UtcNow);
      // Raw memory blocks and the checkpoint are saved to the backup file only when
      // failure-recovery parameters are requested; otherwise the backup stays in memory and
      // nothing is saved.
      if (_backupFailureRecoveryParameters)
      {
        IEnumerable<ParameterIdentifier> blocksToRestore = GetBlocksToRestore(parameterAccess);

        _logger.Info("Reading the {0} EEPROM memory block(s) that will be modified during the update", blocksToRestore.Count());
        DigitalInstrumentValues blockValues = await parameterAccess.ReadValuesAsync(blocksToRestore).ConfigureAwait(false);

        // Read the MDA twice to clear the buffers. This prevents a revision check
        // failure when reading the LB.
        if (blockValues.ContainsKey(MdaBlock))
        {
          // The checkpoint is set to InitializationInProgress between the first and second reads,
          // then reset to 0 after the second read.
          DigitalInstrumentValues tempStatus = new DigitalInstrumentValues { [CheckpointParameter] = (uint)FirmwareUpdateState.InitializationInProgress };

          // Firmware update state must be set to status 1 AFTER the first reading to be considered as an invalid environment.
          // This flag will be reseted back to 0 as soon as the reading is done.
          parameterAccess.WriteValues(tempStatus);

          // The second read replaces the first result, and only its values go into the backup.
          blockValues = await parameterAccess.ReadValuesAsync(blocksToRestore).ConfigureAwait(false);

          // Set fw update status back to 0 after second reading. This is a legacy code from the micro double-read workaround.
          tempStatus[CheckpointParameter] = 0u;
          parameterAccess.WriteValues(tempStatus);
        }

        deviceBackup.AddRange(blockValues);

        if (_memoryBankProperties.MemoryBankProperties.ContainsKey(MemoryIdentifier.BluetoothEeprom))
        {
          ParameterIdentifier activeBtImageParamaterIdentifier = parameterAccess.GetActiveBluetoothImageParameter();

          _logger.Debug("Backing up active bluetooth image parameter.");
          DigitalInstrumentValues currentBtImageParameterValue = await parameterAccess
            .ReadValuesAsync(new[] { activeBtImageParamaterIdentifier }).ConfigureAwait(false);

          deviceBackup.AddRange(currentBtImageParameterValue);
        }

        // Settings captured before initialization overwrite any value read from the device for the
        // same parameter.
        foreach (var preInitDeviceSetting in updateState.PreInitializationDeviceSettings)
        {
          deviceBackup[preInitDeviceSetting.Key] = preInitDeviceSetting.Value;
        }

        DigitalInstrumentValues fittingTimeUpdate = new DigitalInstrumentValues
        {
          [FittingTimeParameter] = fittingTime,
          [CheckpointParameter] = (uint)FirmwareUpdateState.InitializationInProgress
        };
        // The backup records the checkpoint as InitializationInProgress, so restoring it leaves
        // the device still flagged for recovery until clean-up runs.
        deviceBackup.AddRange(fittingTimeUpdate);

        // The backup is saved before the checkpoint is written to the device, so a device flagged
        // as in progress always has a saved backup behind it.
        _backupService.Save(deviceBackup, _updatePath);

        await _mirroringParameterWriter.WriteAndCommitValuesAsync(fittingTimeUpdate).ConfigureAwait(false);
        parameterAccess.WriteValues(fittingTimeUpdate);
      }

      // The in-memory backup gets the fitting time on both paths; without failure-recovery
      // parameters it is not written to the device.
      deviceBackup[FittingTimeParameter] = fittingTime;
      updateState.DeviceBackup = deviceBackup;
    }

    /// <summary>
    /// Returns all memory blocks explicitly specified for exclusion, as well as memory blocks contained within them.  This method
    /// also extends this set by all memory blocks contained by the blocks specifed by the exclusion parameters.
    /// </summary>
    /// <param name="parameterAccess"></param>
    /// <returns>A set of memory blocks that should be/have been excluded from a device backup operation.</returns>
    private IEnumerable<ParameterIdentifier> GetExcludedMemoryBlocks(IMemoryBlockAndParameterAccess parameterAccess)
    {
      // Get all memory blocks specified for exclusion, plus the Bluetooth NVR, which should not be backed up
      IEnumerable<ParameterIdentifier> memoryBlocksToExclude =
        _preservedData.ExcludedMemoryBlocks
                      .Select(b => b.ParameterIdentifier)
                      .Union(parameterAccess.GetMemoryBlocksContainedInMemoryBank(MemoryIdentifier.BluetoothLowEnergyNvr))
                      .Intersect(parameterAccess.AvailableMemoryBlocks);

      // Extend this set by all the memory blocks contained within the specified blocks
      return memoryBlocksToExclude.Union(memoryBlocksToExclude.SelectMany(b => parameterAccess.GetMemoryBlocksContainedIn(b)));
    }

    /// <summary>
    /// If it exists, returns the set of all parameters contained by all memory blocks specified for psm parameter retention, thus seeking to preserve
    /// settings in a way that follows the device-specific rules about which blocks to preserve in this manner.
    /// </summary>
    /// <param name="parameterAccess"></param>
    /// <returns></returns>
    public IEnumerable<ParameterIdentifier> GetParametersFromIgnoredBlocksRequiringParameterSetValues(IMemoryBlockAndParameterAccess parameterAccess)
    {
      IEnumerable<ParameterIdentifier> memoryBlocksToInclude =
        _preservedData.ExcludedMemoryBlocks
                      .Where(b => !b.DisableWritingPsmValues)
                      .Select(b => b.ParameterIdentifier)
                      .Intersect(parameterAccess.NonVolatileMemoryBlocks);
      // Extend this set by all the memory blocks contained within the specified blocks
      memoryBlocksToInclude = memoryBlocksToInclude.Union(memoryBlocksToInclude.SelectMany(b => parameterAccess.GetMemoryBlocksContainedIn(b)));

      return parameterAccess.ParametersForMemoryBlocks(memoryBlocksToInclude).Except(_preservedData.PreservedParameters);
    }

    /// <summary>
    /// Returns a list of memory blocks that need to be restored to the device on firmware update recovery.
    /// </summary>
    public IReadOnlyList<ParameterIdentifier> GetBlocksToRestore(IMemoryBlockAndParameterAccess parameterAccess)
    {
      var list = new List<ParameterIdentifier>();

      // Order matters for restore: the virtual block comes first, then the MDA block of that
      // region followed by the MDA block itself. The MDA block is added only when the region's MDA
      // block exists.
      if (parameterAccess.Contains(LizardBrainVirtualBlock))
      {
        list.Add(LizardBrainVirtualBlock);
      }

      if (parameterAccess.Contains(LizardBrainMdaBlock))
      {
        list.Add(LizardBrainMdaBlock);
        list.Add(MdaBlock);
      }

      return list;
    }

    /// <summary>
    /// Returns null instead of throwing when the backup cannot be read, so the caller can make a
    /// new backup.
    /// </summary>
    private DigitalInstrumentValues RestoreDeviceBackup()
    {
      DigitalInstrumentValues deviceBackup = null;

      try
      {
        deviceBackup = _backupService.Restore();
      }
      catch (Exception e)
      {
        _logger.Error("Could not restore the device backup. It may be corrupt.", e);
      }

      return deviceBackup;
    }
  }
}
