using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications;

/// <summary>
/// Wireless version of <see cref="DeviceModel" /> providing device communications for BLE aids.
/// </summary>
public class WirelessDeviceModel : DeviceModel, IWirelessDeviceModel
{
    #region Private Variables

    /// <summary>
    /// Set from the aid's connectivity flags: true only for BLE without NFMI, and false when the
    /// configuration is missing.
    /// </summary>
    private bool _isBleButNotNfmi;

    #endregion

    #region Public Properties

    public IIdentityResolvingKeyCollection? IdentityResolvingKey { get; private set; }

    #endregion

    #region Constructors
    
    /// <summary>
    /// Initializes a new instance of the <see cref="WirelessDeviceModel"/> class.
    /// </summary>
    /// <param name="side">The side of the device model.</param>
    /// <param name="communicationsManager">The communications manager to use.</param>
    /// <param name="patientDataProvider">The patient data provider to use.</param>
    /// <param name="reconnectHearingAidPlan">The reconnect hearing aid plan.</param>
    /// <param name="deviceConnectionManagerFactory">The device connection manager factory.</param>
    /// <param name="getIsInFittingSession">A delegate for whether the communications manager is in an active fitting session.</param>
    public WirelessDeviceModel(Side side, ICommunicationsManager communicationsManager, IPatientDataProvider patientDataProvider,
                               IReconnectHearingAidPlan reconnectHearingAidPlan, IDeviceConnectionManagerFactory deviceConnectionManagerFactory,
                               Func<bool> getIsInFittingSession)
        : base(side, communicationsManager, patientDataProvider, reconnectHearingAidPlan,
               deviceConnectionManagerFactory, getIsInFittingSession)
    {
        // Paired with the unsubscribe in Dispose; without it the manager would keep this model
        // alive.
        DeviceConnectionManager.SignalStrengthChanged += DeviceConnectionManager_SignalStrengthChanged;
    }
    #endregion

    #region Public Methods

    protected override void Dispose(bool disposing)
    {
        if (!IsDisposed)
        {
            DeviceConnectionManager.SignalStrengthChanged -= DeviceConnectionManager_SignalStrengthChanged;
        }

        base.Dispose(disposing);
    }

    /// <inheritdoc/>
    public override void SetLiveDeviceIdentity(IStartFittingAid? startFittingAid)
    {
        // A null aid clears the identity and leaves StartFittingAid and the BLE flag unchanged.
        if (startFittingAid is null)
        {
            LiveDeviceIdentity = null;
            return;
        }

        StartFittingAid = startFittingAid;

        var connectivityCapabilities = startFittingAid.MarketedHearingAidConfiguration?.ConnectivityCapabilities;

        // The null check on the configuration comes first, which makes the .Value reads on the
        // nullable capabilities safe.
        _isBleButNotNfmi = startFittingAid.MarketedHearingAidConfiguration is not null &&
                           connectivityCapabilities.Value.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromPC) &&
                           !connectivityCapabilities.Value.HasFlag(ConnectivityCapabilities.EarToEarAudioStreaming);

        // The flag is set before the base call, so anything the base triggers already sees the
        // current value.
        base.SetLiveDeviceIdentity(startFittingAid);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// The wireless device model's programmer model.
    /// </summary>
    public IWirelessProgrammerModel? ProgrammerModel => base.ProgrammerModel as IWirelessProgrammerModel;

    /// <summary>
    /// Returns whether this device is part of an E2E pair when connecting BLE to BLE
    /// </summary>
    public bool IsPartOfBluetoothE2EFittingPair
    {
        // True only for a binaural fitting of BLE-only aids, and not for updates, factory reset or
        // remote fitting.
        get
        {
            return CommunicationsManager.FittingSide == FittingSide.Binaural &&
                   !CommunicationsManager.FittingType.IsDeviceUpdate() &&
                   CommunicationsManager.FittingType != FittingType.ResetToFactorySettings &&
                   CommunicationsManager.FittingType != FittingType.RemoteFitting &&
                   _isBleButNotNfmi;
        }
    }

    /// <summary>
    /// Gets the signal strength in logical strength units for this device.
    /// </summary>
    public double SignalStrength => DeviceConnectionManager.SignalStrength;

    protected override void CacheBondInfo()
    {
        // Relies on the programmer model being wireless; the null-forgiving operator would throw
        // otherwise.
        ProgrammerModel!.UpdateBondInfoForDevice(this);
    }

    protected override void ResetDeviceModel()
    {
        base.ResetDeviceModel();

        // Clears wireless state along with the base reset so a key from a previous aid is never
        // reused.
        IdentityResolvingKey = null;
        _isBleButNotNfmi = false;
    }

    /// <summary>
    /// The key is taken from the Bluetooth connection first and from the inner BLE security
    /// connection second; if neither has one, the previous key is kept.
    /// </summary>
    private void UpdateWirelessSettings()
    {
        // First attempt updating the wireless settings from the connection, e.g.: we have already connected to a fresh unscanned aid.
        if (DeviceConnectionManager.DeviceConnection is ProFitBluetoothConnection bluetoothConnection)
        {
            if (bluetoothConnection?.IdentityResolvingKey is not null)
            {
                IdentityResolvingKey = bluetoothConnection.IdentityResolvingKey;
                return;
            }
        }

        // Then for some situations, e.g.: Cleared pairings, seems blank connection will not give us irk from initial process, reading from connection manager.
        if (DeviceConnectionManager.DeviceConnection?.InnerConnection is IBleSecurityManagerDeviceConnection bleDeviceConnection)
        {
            if (bleDeviceConnection.DeviceIdentity?.IdentityResolvingKey is not null)
            {
                IdentityResolvingKey = bleDeviceConnection.DeviceIdentity.IdentityResolvingKey;
            }
        }
    }

    protected override void UpdateScatternetStateIfNeeded(bool isReconnect)
    {
        // in this context, Fine tolerance of 5 degrees, as we need to attempt to verify the backlink to move away from scan mode.
        var backlinkTolerance = isReconnect ? 5 : 10;

        var establishE2EConnectionTask = new TaskEstablishE2EConnectionForBleAids(Side, backlinkTolerance);
        // The task is started without awaiting, so this method returns before the E2E connection
        // is set up and its exceptions are not seen here.
        TaskRunner.ExecuteTaskAsync(establishE2EConnectionTask);
    }

    protected override void AdditionalFirmwareSetupIfNecessary()
    {
        UpdateWirelessSettings();
    }

    /// <summary>
    /// Clears any existing HAC and VHA, creates a new one, and reinitializes it.
    /// </summary>
    /// <param name="newHAC">The new hearing aid controller to use.</param>
    /// <returns>A task representing the clear and initialize process.</returns>
    /// <remarks>
    /// It's important to do the wireless identifiers (BT identity address, IRK, address of NFMI partner in a pair)
    /// after the HAC is configured in case we're picking up from an offline fitting where the wireless
    /// identities need to be preserved from the previous session.
    /// </remarks>
    public override async Task UpdateHearingAidControllerAsync(IHearingAidController newHAC)
    {
        // Set the wireless settings once the new hearing aid controller is in place.
        await base.UpdateHearingAidControllerAsync(newHAC);

        // A null controller skips the wireless update, so the identity from the previous
        // controller stays.
        if (newHAC is not null)
        {
            UpdateWirelessSettings();
        }
    }

    #endregion

    public event DeviceSignalStrengthChangedEventHandler? SignalStrengthChanged;

    private void DeviceConnectionManager_SignalStrengthChanged(object? sender, double signalStrength)
    {
        // The side is passed as the sender so listeners can tell left from right.
        SignalStrengthChanged?.Invoke(Side, signalStrength);
    }
}
