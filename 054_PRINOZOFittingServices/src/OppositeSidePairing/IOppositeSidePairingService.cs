/*
 * Declares pairing between the services of two opposite-side aids: a check, an asynchronous
 * attempt that reports success, and removal of the pairing.
 */
using System.Threading.Tasks;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.OppositeSidePairing
{
    public interface IOppositeSidePairingService : IFittingService
    {
        bool IsPairedWith(IOppositeSidePairingService otherAidPairingService);
        Task<bool> TryPairWithAsync(IOppositeSidePairingService otherAidPairingService);
        Task RemoveAidPairingAsync();
    }
}
