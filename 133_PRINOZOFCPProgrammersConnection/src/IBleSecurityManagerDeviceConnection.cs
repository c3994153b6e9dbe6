/*
 * A device link that adds encryption, an encrypted-state flag, a device identity and a request to
 * delete the bond on disconnect.
 */
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IBleSecurityManagerDeviceConnection : IBleDeviceConnection, IHasBleDeviceIdentity, IDeviceIdentityResolved
{
    Task EncryptAsync();

    bool IsEncrypted { get; }

    Task DeleteBondOnDisconnectAsync();
}
