/*
 * Exposes a fixed set of demo indicator groups by name, looking each up in the dictionary handed
 * to the constructor.
 */
using PRINOZO.Common.ComponentFramework;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class CommonIndicatorAccess : IIndicatorAccess
    {
        [SubMembersNeedDependencies]
        private readonly IDictionary<string, IDemoIndicatorGroup> _indicatorGroups;

        public CommonIndicatorAccess(IDictionary<string, IDemoIndicatorGroup> indicatorGroups)
        {
            _indicatorGroups = indicatorGroups;
        }

        public IEnumerable<string> AvailableIndicatorGroups => _indicatorGroups.Keys;

        public IDemoIndicatorGroup GetIndicatorGroup(string indicatorGroupName)
        {
            // An unknown group name yields null rather than throwing, so callers must check the
            // result.
            return _indicatorGroups.TryGetValue(indicatorGroupName, out var indicatorGroup) ? indicatorGroup : null;
        }
    }
}
