/*
 * Creates the parts of a firmware update: one monaural update process per hearing aid and the two
 * disconnect dialogs that DeviceUpdateRunner uses. The wireless and binaural flags are fixed at
 * construction and passed to each part it creates.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate;
using ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess;

public class FirmwareUpdateFactory : IDeviceUpdateFactory
{
    /// <summary>
    /// Also passed to BasicLogManager.GetLogger, so the runner and each process log under the same
    /// category.
    /// </summary>
    public static string FirmwareUpdateLoggingCategory = "DFU";
    private readonly Func<Side, Task<IDeviceFirmwareUpdateService>> _getFirmwareUpdateService;
    private bool _isWireless;
    private bool _isBinauralUpdate;

    public string LoggingCategory => FirmwareUpdateLoggingCategory;

    public FirmwareUpdateFactory(Func<Side, Task<IDeviceFirmwareUpdateService>> getFirmwareUpdateService, bool isWireless, bool isBinauralUpdate)
    {
        _getFirmwareUpdateService = getFirmwareUpdateService.ThrowIfNull(nameof(getFirmwareUpdateService));
        _isWireless = isWireless;
        _isBinauralUpdate = isBinauralUpdate;
    }

    public IMonauralLongRunningProcess CreateMonauralLongRunningProcess(IFittingInstrument fittingInstrument, IReconnectHearingAidPlan reconnectionPlan)
    {
        var logger = BasicLogManager.GetLogger(FirmwareUpdateLoggingCategory);
        // The task factory is built per instrument from its side, the binaural flag and a check on
        // that instrument's firmware version.
        var taskBuilder = new FirmwareUpdateTaskFactory(fittingInstrument.Side, _isBinauralUpdate, fittingInstrument.FirmwareVersion.IsManualDfuAgentResetRequiredIfNvmWriteErrorDetected(), logger);
        // The service lambda is handed to the process unevaluated, so the update service for this
        // side is only requested when the process calls it.
        return new MonauralFirmwareUpdate(fittingInstrument, () => _getFirmwareUpdateService(fittingInstrument.Side), taskBuilder, reconnectionPlan, logger, 30);
    }

    public ISideAwareMessageHandler CreateInitialDisconnectedMessageHandler(FittingSide fittingSide)
    {
        // Only the initial dialog takes the wireless flag.
        return new DeviceUpdateInitialDisconnectedMessageHandler(fittingSide, _isWireless);
    }

    public ISideAwareMessageHandler CreateSecondaryDisconnectedMessageHandler(FittingSide fittingSide)
    {
        // The secondary dialog depends only on the side, which the runner may later re-target.
        return new FirmwareUpdateSecondaryDisconnectedMessageHandler(fittingSide);
    }
}
