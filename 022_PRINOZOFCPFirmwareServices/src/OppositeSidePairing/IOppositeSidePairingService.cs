using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing
{
    /// <summary>
    /// Pairs a hearing aid with the aid of the opposite side and tells whether the two are paired.
    /// </summary>
    public interface IOppositeSidePairingService
    {
        Task<bool> IsPairedAsync();

        Task<bool> IsPairedWithAsync(IOppositeSidePairingService otherAidPairingService);

        /// <summary>
        /// Returns false instead of throwing when pairing does not succeed.
        /// </summary>
        Task<bool> TryPairWithAsync(IOppositeSidePairingService otherAidPairingService);

        Task RemoveAidPairingAsync();
    }
}
