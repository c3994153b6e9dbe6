/*
 * Declares how position maps are built from position map data and the preset configuration. One
 * kind has string enumeration positions created with new(), the other has convertible positions. A
 * third member wraps an existing map and swaps out its choice of best position.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// Creates the position maps of adjustments from their position map data.
    /// </summary>
    public interface IPositionMapFactory
    {
        IPositionMap<TPosition> CreateStringBasedPositionMap<TPosition>(PositionMapData positionMapData, IPresetConfiguration presetConfiguration, int? presetIndex = null)
            where TPosition : StringEnumerationBase, new();

        IPositionMap<TPosition> CreateNonStringBasedPositionMap<TPosition>(PositionMapData positionMapData, IPresetConfiguration presetConfiguration, int? presetIndex = null)
            where TPosition : IConvertible;

        /// <summary>
        /// The function receives the map and a set of values and returns the position to use for
        /// them.
        /// </summary>
        IPositionMap<TPosition> OverrideFindBestPositionBehavior<TPosition>(IPositionMap<TPosition> originalPositionMap,
            Func<IPositionMap<TPosition>, IEnumerable<object>, TPosition> findBestPositionForValueFunc);
    }
}
