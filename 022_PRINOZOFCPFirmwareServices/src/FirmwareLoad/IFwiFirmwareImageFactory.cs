/*
 * Produces an FWI firmware image asynchronously on request.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFwiFirmwareImageFactory
    {
        Task<IFwiFirmwareImage> GetFwiFirmwareImageAsync();
    }
}
