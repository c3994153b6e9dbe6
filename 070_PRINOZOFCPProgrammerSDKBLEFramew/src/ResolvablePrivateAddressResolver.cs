using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// Resolves addresses with the address hash of the connection layer's address extensions.
    /// </summary>
    public class ResolvablePrivateAddressResolver : IResolvablePrivateAddressResolver
    {
        public bool IsPrivateAddressKnownForKey(DeviceAddress resolvablePrivateAddress, IIdentityResolvingKeyCollection identityResolvingKey) =>
            resolvablePrivateAddress.IsPrivateAddressKnownForKey(identityResolvingKey);
    }
}
