using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Framework.Communications.DirectParameterAccess;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Framework.Communications;

/// <summary>
/// Wired version of <see cref="DeviceModel" /> providing device communications.
/// </summary>
public class WiredDeviceModel : DeviceModel, IWiredDeviceModel
{
    #region Private Variables
    /// <summary>
    /// The communications manager cast as a <see cref="IWiredCommunicationsManager"/>.
    /// </summary>
    private readonly IWiredCommunicationsManager _wiredCommunicationsManager;
    #endregion
    
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="WiredDeviceModel"/> class.
    /// </summary>
    /// <param name="side">The side of the device model.</param>
    /// <param name="communicationsManager">The communications manager to use.</param>
    /// <param name="patientDataProvider">The patient data provider to use.</param>
    /// <param name="reconnectHearingAidPlan">The reconnect hearing aid plan.</param>
    /// <param name="deviceConnectionManagerFactory">The device connection manager factory.</param>
    /// <param name="getIsInFittingSession">A delegate for whether the communications manager is in an active fitting session.</param>
    public WiredDeviceModel(Side side, IWiredCommunicationsManager communicationsManager, IPatientDataProvider patientDataProvider,
                            IReconnectHearingAidPlan reconnectHearingAidPlan, IDeviceConnectionManagerFactory deviceConnectionManagerFactory, Func<bool> getIsInFittingSession)
        : base(side, communicationsManager, patientDataProvider, reconnectHearingAidPlan, deviceConnectionManagerFactory,  getIsInFittingSession)
    {
        _wiredCommunicationsManager = communicationsManager;
    }
    #endregion
    
    #region Public Methods
    /// <inheritdoc/>
    public async Task SetDeviceDataFromDiscoveryAsync(IFirmwareControl firmwareControl)
    {
        firmwareControl.ThrowIfNull(nameof(firmwareControl));

        var discoveryData = _wiredCommunicationsManager.GetWiredAidDiscoveryData(Side);
        discoveryData.ThrowIfNull(nameof(discoveryData));

        // Discovery data must describe the same device and address this model was made for, or the
        // model's state would mix two aids.
        if (!LiveDeviceIdentity!.Equals(new LiveDeviceIdentity(discoveryData.ProgrammableDevice, discoveryData.DeviceConnectionAddress, discoveryData.SerialNumber)))
        {
            throw new InvalidOperationException("The device model is for a different hearing aid that provided discovery data");
        }

        // The firmware control must wrap this model's own connection object; reference equality,
        // not value equality, is what is checked.
        if (ReferenceEquals(firmwareControl.GetComponent<IDeviceConnection>(), DeviceConnectionManager.DeviceConnection!.InnerConnection) == false)
        {
            throw new InvalidOperationException("The device model is for a different connection than the provided firmware control");
        }

        // Device state is assigned before parameter access is built, because the accessor is taken
        // from this FirmwareControl.
        FirmwareControl = firmwareControl;
        FirmwareConfigurationVersion = discoveryData.FirmwareConfiguration;
        FirmwareVersion = discoveryData.FirmwareVersion;
        MarketedHearingAidConfiguration = discoveryData.MarketedHearingAidConfiguration;
        WirelessIdentity = discoveryData.WirelessIdentity;

        UniqueDeviceId = discoveryData.SerialNumber;

        IDigitalParameterAccess digitalParameterAccess = FirmwareControl.GetComponent<IDigitalParameterAccess>();
        SetParameterValueIsOutOfRangeNotifier(digitalParameterAccess);

        ParameterAccessor = await ParameterAccessorFactory.CreateDirectParameterAccessorAsync(digitalParameterAccess, IsLegacyInspireProduct).ConfigureAwait(false);

        // An aid that is not final-programmed is refused after its state has been assigned; the
        // exception carries a translated message.
        if (ParameterAccessor.AidIsFinalProgrammed == false)
        {
            throw new InvalidOperationException(UITranslator.GetString(ProFitStringKeys.UnSupportedHearingAidFirmware));
        }

        // Progress is only reported once every check above has passed.
        FireHearingAidReadProgressUpdate();
    }
    #endregion

    #region Protected Methods
    protected override void UpdateWirelessIdentifyIfNecessary(TaskCreateFirmwareControl taskCreateFirmwareControl)
    {
        WirelessIdentity = new DisconnectedWirelessIdentity
        {
            AidPairingId = taskCreateFirmwareControl.AidPairingId,
            BleMacAddress = taskCreateFirmwareControl.BluetoothMACAddress,
            NfmiAddress = taskCreateFirmwareControl.NFMIInstrumentAddress
        };

        SetLiveDeviceIdentity(LiveDeviceIdentity?.ProgrammableDevice, WirelessIdentity);
    }

    public override async Task RunReinitializeDeviceTaskAsync(bool isSoftwareShuttingDown)
    {
        // Long-running tasks finish first so reinitialization does not run under an active read or
        // program.
        await WaitForLongRunningTasksToEndAsync().ConfigureAwait(false);
        var taskReInitialize = new TaskReinitialize(Side, false);

        await TaskRunner.ExecuteTaskAsync(taskReInitialize).ConfigureAwait(false);
        // The firmware control is disposed only after the reinitialize task has used it.
        FirmwareControl?.Dispose();

        if (isSoftwareShuttingDown == false)
        {
            // Going to some screen that doesn't reset everything. So good idea to wait for
            // a moment so that changing screens waits for the PnP payload
            await Task.Delay(500).ConfigureAwait(false);
        }
    }
    #endregion
}
