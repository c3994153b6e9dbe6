using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// A programmer's in-memory store of device identities that its device connections also update:
    /// identities confirmed by a bond are recorded, and those whose keys a peripheral rejected are
    /// dropped.
    /// </summary>
    public interface IBleProgrammerIdentityDictionary : IBleDeviceIdentityStore
    {
        void AddOrUpdateKnownValidDeviceIdentity(IBleDeviceIdentity newBleDeviceIdentity);

        void RemoveDeviceIdentityFromStore(DeviceAddress identityAddress, bool keysRejectedByPeripheral);
    }
}
