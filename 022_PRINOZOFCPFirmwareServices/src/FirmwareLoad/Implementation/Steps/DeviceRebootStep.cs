using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
  /// <summary>
  /// Logic to reboot a device.
  /// </summary>
  public class DeviceRebootStep : IFirmwareLoadStep
  {
    /// <summary>
    /// When true the active connection is disposed after the reset, so no later step can use it.
    /// </summary>
    private readonly bool _disposeConnection;

    [NeedsDependency]
    private readonly ICategorizedLogger _logger;

    /// <summary>
    /// Logic to reboot a device.
    /// </summary>
    /// <param name="disposeConnection">Set this to true if the device connection should be disposed after the load is complete.</param>
    /// <param name="description">A descriptino of the step.</param>
    public DeviceRebootStep(bool disposeConnection, string description)
    {
      _disposeConnection = disposeConnection;
      Description = description ?? string.Empty;
    }

    /// <inheritdoc />
    public FirmwareLoadAction Action => FirmwareLoadAction.Reboot;

    /// <inheritdoc />
    public string Description { get; private set; }

    /// <inheritdoc />
    public async Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
    {
      // Can cast down in this step because the reset command remains unchanged.
      var systemResetCommand = sharedData.ActiveProtocolInstance.GetComponent<ISystemResetCommand>();

      _logger.Debug("Sending reboot command to device.");

      // Reset failures are logged at debug and ignored, since the device may drop the link while
      // rebooting.
      try
      {
        await systemResetCommand.ResetDeviceAsync().ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        _logger.Debug("Exception while trying to reboot device.", ex);
      }

      // Now if the device connection should be disposed, do so
      if (_disposeConnection)
      {
        var activeConnection = sharedData.ActiveConnection;
        _logger.Debug("Disposing connection after reboot.");
        // Runs even if the reset threw.
        activeConnection.Dispose();
      }
    }
  }
}
