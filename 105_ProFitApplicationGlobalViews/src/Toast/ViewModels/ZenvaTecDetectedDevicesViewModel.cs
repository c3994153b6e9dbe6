/*
 * Specializes the wireless detected-devices view for ZenvaTec programmers by reading the
 * programmer information as the ZenvaTec kind and branching on its runtime mode. In BluetoothWiFi
 * mode ShowPeerId is true, so the subheading, tooltip and disconnected text show the peer id, and
 * the reconnect and empty-list texts use pairing strings. Other modes fall back to the base text.
 * OnPropertyChanged re-raises the dependent text properties when disconnection or connection
 * status changes, and the refresh period is fixed at ten seconds.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using IAidDiscoveryData = ProFit.Framework.Communications.Interfaces.IAidDiscoveryData;
using IWirelessAidDiscoveryData = ProFit.Framework.Communications.Interfaces.IWirelessAidDiscoveryData;
using ProFitStringKeys = ProFitStringEnums.ProFitStringKeys;


namespace ProFit.Application.GlobalViews.Toast.ViewModels;


public class ZenvaTecDetectedDevicesViewModel
    : WirelessDetectedDevicesViewModel
{
    public ZenvaTecDetectedDevicesViewModel(
        CommunicationsViewModel commViewModel,
        IActiveProgrammer activeProgrammer,
        IBeginInvoke beginInvoke)
        : base(commViewModel, activeProgrammer, beginInvoke)
    {}
    
    /// <summary>
    /// Null when the base programmer information is not the ZenvaTec kind; members below
    /// dereference it without a check.
    /// </summary>
    public ZenvaTecProgrammerInformation? ProgrammerInformation => base.ProgrammerInformation as ZenvaTecProgrammerInformation;


    private string PeerIdConnectUsingLabel => string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.Comm_PeerID_Connect_Using_Colon_Text), ProgrammerInformation.PeerIdName);

    /// <summary>
    /// Hidden once the programmer disconnects or outside BluetoothWiFi mode. Otherwise a peer id
    /// name N and a formatted id 123 give "N: 123".
    /// </summary>
    public override string ProgrammerSubheading => ProgrammerHasBeenDisconnected || !ShowPeerId
        ? null
        : string.Format(CultureInfo.CurrentCulture,
            "{0}: {1}",
            ProgrammerInformation.PeerIdName,
            ProgrammerInformation.FormattedPeerId);

    public override string ProgrammerSubheadingTooltip => !ShowPeerId
        ? null
        : ProgrammerInformation.FormattedPeerId;
    
    public override string ProgrammerDisconnectedText 
    {
        get
        {
            if (!this.ShowPeerId)
            {
                // Without a peer id, a connection already in use gets its own message, and any
                // other status falls back to the base text.
                return this.ProgrammerConnectionStatus == ProgrammerConnectionStatus.ConnectionInUse
                    ? UITranslator.GetString(ProFitStringKeys.Comm_NA_Programmers_ConnectionInUse)
                    : base.ProgrammerDisconnectedText;
            }

            // In BluetoothWiFi mode the formatted connect-using label is followed by a space and
            // the formatted peer id.
            return $"{this.PeerIdConnectUsingLabel} {this.ProgrammerInformation.FormattedPeerId}";
        }
    }

    /// <summary>
    /// Same value as the subheading tooltip: the formatted peer id, or null outside BluetoothWiFi
    /// mode.
    /// </summary>
    public override string ProgrammerDisconnectedTooltip => ProgrammerSubheadingTooltip;

    public override string ProgrammerReconnectButtonText
    {
        get
        {
            return ProgrammerInformation!.RuntimeConfiguration.Mode == ZenvaTecMode.BluetoothWiFi
                ? UITranslator.GetString(ProFitStringKeys.ZenvaTecPairDevice_ReconnectText)
                : base.ProgrammerReconnectButtonText;
        }
    }

    public override string NoAidsDetectedText
    {
        get
        {
            // In BluetoothWiFi mode, an empty list is reported as a pairing error rather than the
            // generic no-aids text.
            if (ProgrammerInformation!.RuntimeConfiguration.Mode == ZenvaTecMode.BluetoothWiFi)
            {
                return UITranslator.GetString(ProFitStringKeys.ZenvaTecPairDevice_ErrorText);
            }

            return base.NoAidsDetectedText;
        }
    }

    protected override TimeSpan RefreshDuration => TimeSpan.FromSeconds(10);

    /// <summary>
    /// Drives the subheading, tooltip and disconnected text; it throws if ProgrammerInformation is
    /// not the ZenvaTec kind.
    /// </summary>
    public bool ShowPeerId => ProgrammerInformation!.RuntimeConfiguration.Mode == ZenvaTecMode.BluetoothWiFi;

    /// <summary>
    /// The subheading and disconnected text are computed from these source properties, so bindings
    /// refresh only if their changes are re-raised here. Each nested call passes a different name
    /// that matches neither check, so the recursion stops after one level.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(ProgrammerHasBeenDisconnected))
        {
            OnPropertyChanged(nameof(ProgrammerSubheading));
            OnPropertyChanged(nameof(ProgrammerDisconnectedText));
        }

        if (propertyName == nameof(ProgrammerConnectionStatus))
        {
            OnPropertyChanged(nameof(ProgrammerDisconnectedText));
        }
    }
}
