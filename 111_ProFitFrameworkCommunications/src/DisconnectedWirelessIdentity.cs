using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace ProFit.Framework.Communications;

/// <summary>
/// A <see cref="IWirelessIdentity"/> implementation for use when the aid is not be able to be communicated with
/// (such as when transferring from remote to live fitting).
/// </summary>
public class DisconnectedWirelessIdentity : IWriteableWirelessIdentity
{
    #region Private Variables
    private int? _nfmiAddress;
    #endregion

    #region Properties
    /// <inheritdoc/>
    public string AidPairingId { get; set; } = string.Empty;

    /// <inheritdoc/>
    public DeviceAddress BleMacAddress { get; set; } = DeviceAddress.None;

    /// <inheritdoc/>
    public int? NfmiAddress { get => _nfmiAddress; set => _nfmiAddress = value == null || value == 0 ? null : value; }
    #endregion
}
