/*
 * Narrows a position map to the environments last stored in ValidEnvironments that also have an
 * entry in PresetUtils.OrderedEnvironmentNames, sorted by that entry's value; the items and the
 * count follow the same filtered order.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class PresetEnvironmentAdjustmentPositionMapProxy : PositionMapProxy<EnvironmentName, PositionItemProxy>
    {
        internal List<EnvironmentName> ValidEnvironments { get; set; } = new List<EnvironmentName>();

        public PresetEnvironmentAdjustmentPositionMapProxy()
        {
        }

        /// <summary>
        /// Rebuilt on every access. A valid environment missing from the ordering dictionary is
        /// dropped, and an empty ValidEnvironments yields an empty list.
        /// </summary>
        public override IReadOnlyList<EnvironmentName> OrderedPositions => base.OrderedPositions.Where(pos => ValidEnvironments.Contains(pos) && PresetUtils.OrderedEnvironmentNames.ContainsKey(pos)).OrderBy(env => PresetUtils.OrderedEnvironmentNames[env]).ToList();

        public override IReadOnlyList<IPositionItem> OrderedPositionItems => OrderedPositions.Select(pos => this[pos]).ToList();

        public override int Count => OrderedPositions.Count;
    }
}
