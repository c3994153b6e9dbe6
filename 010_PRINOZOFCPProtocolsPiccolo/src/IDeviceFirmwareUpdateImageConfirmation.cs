using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// An interface to allow a programmer to confirm a code image swap 
  /// after a firmware update for one or two devices.
  /// </summary>
  public interface IDeviceFirmwareUpdateImageConfirmation
  {
    /// <summary>
    /// Confirms a single target image after firmware update
    /// </summary>
    /// <param name="newTargetVersionProtocol">A protocol to the device to confirm the image swap on.</param>
    /// <param name="targetFirmwareVersion">The firmware version of the swapped image to verify.</param>
    Task ConfirmTargetImageAsync(IProtocol newTargetVersionProtocol, FirmwareVersion targetFirmwareVersion);

    /// <summary>
    /// Confirms that both devices are running the new images after firmware update
    /// </summary>
    /// <param name="deviceOneTargetVersionProtocol">A protocol to the primary device to confirm the image swap on.</param>
    /// <param name="deviceTwoTargetVersionProtocol">A protocol to the secondary device to confirm the image swap on.</param>
    /// <returns>Task to track the completion of the verification</returns>
    Task ConfirmPairedTargetImagesAsync(IProtocol deviceOneTargetVersionProtocol, IProtocol deviceTwoTargetVersionProtocol, FirmwareVersion targetFirmwareVersion);
  }
}
