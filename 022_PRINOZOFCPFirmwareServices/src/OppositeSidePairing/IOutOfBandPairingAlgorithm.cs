using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing
{
    /// <summary>
    /// Derives the keys two paired aids share from their identity resolving keys.
    /// </summary>
    public interface IOutOfBandPairingAlgorithm
    {
        IReadOnlyCollection<byte> GenerateBinauralSetIdentityResolvingKey(
            IIdentityResolvingKeyCollection firstIdentityResolvingKey,
            IIdentityResolvingKeyCollection secondIdentityResolvingKey);

        IBleDeviceBondKeys GenerateBondKeys(
            IIdentityResolvingKeyCollection firstIdentityResolvingKey,
            IIdentityResolvingKeyCollection secondIdentityResolvingKey);
    }
}
