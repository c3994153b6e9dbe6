/*
 * Produces a parameter script package asynchronously; forceRefresh defaults to false.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface IParameterScriptPackageDataGenerator
    {
        Task<IParameterScriptPackage> GetParameterScriptPackageDataAsync(bool forceRefresh = false);
    }
}
