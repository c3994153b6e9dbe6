/*
 * Contract for one asynchronous call that deletes the broadcast accessories.
 */
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.BroadcastAccessories
{
    public interface IDeleteBroadcastAccessories
    {
        Task DeleteBroadcastAccessoriesAsync();
    }
}
