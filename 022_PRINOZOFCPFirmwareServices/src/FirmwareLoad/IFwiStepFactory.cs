/*
 * Builds the list of firmware load steps from a given FWI firmware image.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFwiStepFactory
    {
        Task<IReadOnlyList<IFirmwareLoadStep>> GetFirmwareLoadStepsAsync(IFwiFirmwareImage fwiFirmwareImage);
    }
}
