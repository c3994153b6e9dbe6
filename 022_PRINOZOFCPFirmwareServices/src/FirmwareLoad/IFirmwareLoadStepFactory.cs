/*
 * Supplies, asynchronously, the list of steps a firmware load runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFirmwareLoadStepFactory
    {
        Task<IReadOnlyList<IFirmwareLoadStep>> GetFirmwareLoadStepsAsync();        
    }

}
