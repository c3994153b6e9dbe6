using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing
{
    /// <summary>
    /// The identity values of an aid that the opposite side writes when the two pair.
    /// </summary>
    public interface IPairingInformation
    {
        IEnumerable<byte> LittleEndianIdentityResolvingKey { get; }

        Task<string> GetAidPairingIdAsync();

        Task<int?> GetNfmiAddressAsync();

        Task<DeviceAddress> GetBleMacAddressAsync();

        Task<CrosDeviceType> GetCrosTypeAsync();

        Task<IEnumerable<byte>> GetOppositeSideBinauralSetIdentityResolvingKeyAsync();

        Task<IEnumerable<byte>> GetProvisionedSetIdentityResolvingKeyAsync();
    }
}
