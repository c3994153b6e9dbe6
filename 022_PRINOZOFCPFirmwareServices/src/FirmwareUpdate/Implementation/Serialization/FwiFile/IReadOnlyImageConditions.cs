using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    /// <summary>
    /// The device conditions that select which images of a firmware image file load.
    /// </summary>
    public interface IReadOnlyImageConditions
    {
        Task<IReadOnlyList<Condition>> GetConditionsAsync();
    }
}
