using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
  /// <summary>
  /// Implements extension methods that extend IDigitalParameterAccess with the ability to read or write firmware-level parameters. Only
  /// independant of product-specific firmware update structures should appear here.
  /// </summary>
  public static class DigitalParameterAccessExtensions
  {
    /// <summary>
    /// Determines whether firmware recovery is needed for the device.
    /// </summary>
    /// <param name="parameterAccess">The parameter access.</param>
    /// <param name="categorizedLogger"></param>
    public static async Task<bool> AidRequiresFirmwareUpdateFailureRecoveryAsync(
      this IDigitalParameterAccess parameterAccess, ICategorizedLogger categorizedLogger = null)
    {
      // Devices without the checkpoint parameter are reported as not needing recovery, since their
      // update status cannot be read.
      if (!parameterAccess.CheckpointParameterExists())
      {
        categorizedLogger?.Debug("Unable to determine device Firmware Update status: MDA_FirmwareUpdateStatus not found on " +
                                 "this device.");
        return false;
      }

      FirmwareUpdateState state =
        await parameterAccess.ReadValueAsync<FirmwareUpdateState>((ParameterIdentifier)"MDA_FirmwareUpdateStatus").ConfigureAwait(false);
      categorizedLogger?.Debug($"Device firmware update state is: {state}");
      // Any state other than NotInProgress, including InitializationInProgress written by the
      // backup step, means an earlier update did not reach clean-up.
      return state != FirmwareUpdateState.NotInProgress;
    }
  }
}
