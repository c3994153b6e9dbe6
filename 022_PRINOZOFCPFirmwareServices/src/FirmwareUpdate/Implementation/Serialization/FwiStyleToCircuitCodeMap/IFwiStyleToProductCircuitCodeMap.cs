/*
 * Holds a settable list of FwiStyle entries, so a loader can assign it.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    public interface IFwiStyleToProductCircuitCodeMap
    {
        IList<FwiStyle> FwiStyles { get; set; }
    }
}
