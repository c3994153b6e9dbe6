/*
 * Asynchronous clear, enable and disable operations for a data log.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DataLog
{
    public interface IDataLog
    {
        Task ClearAsync();
        Task EnableAsync();
        Task DisableAsync();
    }
}
