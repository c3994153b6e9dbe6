/*
 * Describes a firmware load condition: its id, a description and the list of its possible values.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFirmwareConditionDefiniton
    {
        string Description { get; }
        string Id { get; }
        IReadOnlyList<IFirmwareConditionValue> Values { get; }
    }
}
