/*
 * Holds the collection of dependency objects available while firmware load steps are created.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
    public interface ILoadFirmwareStepCreationContext
    {
        ICollection<object> StepDependencies { get; }
    }
}
