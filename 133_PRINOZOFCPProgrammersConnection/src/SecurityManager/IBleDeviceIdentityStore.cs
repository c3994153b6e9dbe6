using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// The device identities a programmer knows, found by identity or resolvable address.
    /// </summary>
    public interface IBleDeviceIdentityStore
    {
        /// <summary>
        /// Raised with the identity and whether the peripheral rejected its keys.
        /// </summary>
        event EventHandler<(IBleDeviceIdentity, bool)> DeviceIdentityReplacedOrInvalidated;

        bool TryGetValue(DeviceAddress bleDeviceAddress, bool isResolvablePrivateAddress, out IBleDeviceIdentity storedBleDeviceIdentity);

        bool TryAddOrGetExisting(IBleDeviceIdentity identityToAdd, out IBleDeviceIdentity existingIdentity);

        void ClearUnusedDeviceIdentities();

        Task RemoveDeviceIdentityAsync(DeviceAddress identityAddress);
    }
}
