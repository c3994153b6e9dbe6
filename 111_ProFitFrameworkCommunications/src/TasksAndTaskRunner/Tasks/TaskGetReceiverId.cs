/*
 * Identifies the receiver attached to one hearing aid and returns its type, an output and gain
 * pair, side, cable size, status and sensitivity spectra. When the firmware supports digital
 * receiver identification, the receiver is probed and read while the model's reset-to-factory lock
 * is held. The power level is mapped to fixed figures. Otherwise the catalog-based result is used.
 * Remote fitting programmers get null. ReceiverTypeHelper turns digital receiver data into a
 * receiver type and maps that type to the component framework's enum.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.ReceiverID;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public static class ReceiverTypeHelper
  {
    /// <summary>
    /// Null data or ReceiverType 0 gives Stock, and any other value gives Custom. The inward-facing
    /// microphone flag then overrides either one, so a custom receiver with that flag is reported
    /// as StockWithMic.
    /// </summary>
    public static RICReceiverType Parse(IDigitalReceiverData receiverData)
    {
      RICReceiverType receiverType = (receiverData == null || receiverData.ReceiverType == 0) ? RICReceiverType.StockReceiver : RICReceiverType.CustomReceiver;
      var sensorFlags = receiverData?.SensorCapabilities ?? SensorCapabilityFlags.None;
      if (sensorFlags.HasFlag(SensorCapabilityFlags.InwardFacingMicrophone))
      {
        receiverType = RICReceiverType.StockWithMicReceiver;
      }

      return receiverType;
    }

    /// <summary>
    /// The switch has no default arm, so a RICReceiverType value not listed here throws
    /// SwitchExpressionException.
    /// </summary>
    public static PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType ToComponentReceiver(this RICReceiverType digitalType)
    {
      return digitalType switch
      {
        RICReceiverType.Unknown => PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.Unknown,
        RICReceiverType.StockReceiver => PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.Stock,
        RICReceiverType.CustomReceiver => PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.CustomAP,
        RICReceiverType.CustomHealthableReceiver => PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.CustomHealthable,
        RICReceiverType.StockWithMicReceiver => PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.StockWithMic
      };
    }
  }
     
  public partial class TaskGetReceiverId : CommunicationsTask<ReceiverTaskIdResults>
  {
    /// <summary>
    /// In milliseconds; the same limit applies to the presence check and to the information read.
    /// </summary>
    const int WaitForDigitalReceiverPresentTimeout = 750;

    public TaskGetReceiverId(Side side) : base(side)
    {
    }

    protected override async Task<ReceiverTaskIdResults> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default)
    {
      var model = taskDataProvider.GetDeviceModel(Side);

      var isRemoteFittingProgrammer = model.ProgrammerModel.IsZenrovioRemoteFittingProgrammer;
      if (isRemoteFittingProgrammer)
      {
        // Remote fitting programmers get no receiver result at all.
        return null;
      }
      var firmwareControl = model.FirmwareControl;

      if (firmwareControl.IsComponentSupported<IDigitalReceiverIdentification>())
      {
        Matrix matrix = null;
        var digitalReceiverId = firmwareControl.GetComponent<IDigitalReceiverIdentification>();
        IDigitalReceiverData receiverData = null;
        var status = ResistiveIDStatus.Invalid;

        try
        {
          // The lock is held for both the presence check and the read, so they never overlap with
          // other code that takes ResetToFactoryLock.
          using (await model.ResetToFactoryLock.LockAsync().ConfigureAwait(false))
          {
            var waitForDigitalReceiverTimeout = TimeSpan.FromMilliseconds(WaitForDigitalReceiverPresentTimeout);
            // No cancellation token is used; only the 750 ms limit bounds these calls.
            var isReceiverPresent = await digitalReceiverId.GetIsReceiverPresentAsync(CancellationToken.None, waitForDigitalReceiverTimeout).ConfigureAwait(false);
            if (isReceiverPresent)
            {
              receiverData = await digitalReceiverId.ReadDigitalReceiverInformationAsync(
                true, CancellationToken.None, waitForDigitalReceiverTimeout).ConfigureAwait(false);
              // This throws for an unmapped power level. receiverData is already assigned at that
              // point, so the result still carries type, side and spectra, with 0 for output and
              // gain.
              matrix = GetMatrixFromPowerLevel(receiverData.PowerLevel);
              status = ResistiveIDStatus.ValidResistor;
            }
          }
        }
        catch
        {
          // Any failure in the lock, the presence check, the read or the mapping gives Invalid,
          // and the fields read so far are kept.
          status = ResistiveIDStatus.Invalid;
        }

        var receiverSensi = receiverData?.ReceiverSensitivitySpectrum;
        var micSensi = receiverData?.MicrophoneSensitivitySpectrum;

        // With no receiver present, this yields Stock, 0 and 0, Side.None, a null cable size,
        // Invalid status and null spectra.
        var res = new ReceiverTaskIdResults(
          ReceiverTypeHelper.Parse(receiverData), matrix?.Output ?? 0,
          matrix?.Gain ?? 0, receiverData?.ReceiverSide ?? Side.None,
          receiverData?.CableSize, status, 0, 0,
          receiverSensi, micSensi);

        return res;
      }

      return ReadCatalogResult(firmwareControl);
    }

    /// <summary>
    /// Maps each accepted power level to a fixed pair; for example, M gives Matrix(115, 50) and
    /// UpPlus gives Matrix(140, 80). Any other level throws ArgumentOutOfRangeException.
    /// </summary>
    private static Matrix GetMatrixFromPowerLevel(int powerLevel)
    {
      // Accepted power levels as defined in the RDA specification
      var powerLevelAsEnum = ReceiverPowerLevel.FromPowerLevelId(powerLevel);
      if (powerLevelAsEnum == ReceiverPowerLevel.L)
      {
        return new Matrix(107, 40);
      }
      else if (powerLevelAsEnum == ReceiverPowerLevel.M)
      {
        return new Matrix(115, 50);
      }
      else if (powerLevelAsEnum == ReceiverPowerLevel.P)
      {
        return new Matrix(120, 60);
      }
      else if (powerLevelAsEnum == ReceiverPowerLevel.Up)
      {
        return new Matrix(130, 70);
      }
      else if (powerLevelAsEnum == ReceiverPowerLevel.UpMinus)
      {
        return new Matrix(123, 65);
      }
      else if (powerLevelAsEnum == ReceiverPowerLevel.UpPlus)
      {
        return new Matrix(140, 80);
      }

      throw new ArgumentOutOfRangeException($"The provided receiver power level TLV value of {powerLevel} does not map to a gain and output pair defined in the RDA specification.");
    }

    public override bool IsWriteTask => false;
  }
}
