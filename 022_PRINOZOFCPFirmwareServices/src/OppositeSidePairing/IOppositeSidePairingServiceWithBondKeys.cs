using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing
{
    /// <summary>
    /// A pairing service that stores the bond keys the other side hands it, so that both aids
    /// share one set.
    /// </summary>
    public interface IOppositeSidePairingServiceWithBondKeys
    {
        Task<bool> TryPairWithAsync(IOppositeSidePairingService otherAidPairingService, IBleDeviceBondKeys bondKeys);
    }
}
