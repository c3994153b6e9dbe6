/*
 * Lists indicator group names and returns the group for a given name.
 */
using PRINOZO.Common.ComponentFramework;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IIndicatorAccess
    {
        IEnumerable<string> AvailableIndicatorGroups { get; }
        IDemoIndicatorGroup GetIndicatorGroup(string indicatorGroupName);
    }
}
