using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace ProFit.Framework.Communications;

/// <summary>
/// Wireless identity extension methods.
/// </summary>
public static class WirelessIdentityExtensions
{
    #region Methods

    /// <summary>
    /// Determines whether this wireless identity represents the same NFMI bond configuration or BLE pairing id configuration as the other wireless identity.
    /// </summary>
    /// <param name="wirelessIdentity">This wireless identity.</param>
    /// <param name="otherWirelessIdentity">The wireless identity to check to see if he bonding state will match.</param>
    /// <param name="isCrosFitting"><c>True</c>if fitting criss-cross, <c>False</c> otherwise.</param>
    /// <returns><c>True</c> if the wireless identities would indicate the same bonding state, <c>False</c> otherwise.</returns>
    public static bool IsPairingIdentityEquivalentTo(this IWirelessIdentity wirelessIdentity, IWirelessIdentity? otherWirelessIdentity, bool isCrosFitting)
    {
        if (otherWirelessIdentity == null)
        {
            return false;
        }

        // if bond id present, it is mapped to the NFMI address.
        return isCrosFitting ? wirelessIdentity.NfmiAddress == otherWirelessIdentity.NfmiAddress :
                               wirelessIdentity.AidPairingId == otherWirelessIdentity.AidPairingId;
    }
    #endregion
}
