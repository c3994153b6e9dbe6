using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// Tells whether a resolvable private address was made from an identity resolving key.
    /// </summary>
    public interface IResolvablePrivateAddressResolver
    {
        bool IsPrivateAddressKnownForKey(DeviceAddress resolvablePrivateAddress, IIdentityResolvingKeyCollection identityResolvingKey);
    }
}
