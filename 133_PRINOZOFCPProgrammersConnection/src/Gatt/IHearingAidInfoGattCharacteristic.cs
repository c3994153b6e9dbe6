using System.Threading.Tasks;
using System.Threading;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The raw discovery data a hearing aid gives over the air.
    /// </summary>
    public interface IHearingAidInfoGattCharacteristic : IGattCharacteristic
    {
        Task<byte[]> GetRawWirelessDiscoveryDataAsync(bool supportLegacyAids = true);

        Task<byte[]> GetRawWirelessDiscoveryDataAsync(CancellationToken cancellationToken, bool supportLegacyAids = true);
    }
}
