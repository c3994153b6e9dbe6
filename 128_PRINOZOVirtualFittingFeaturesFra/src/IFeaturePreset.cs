using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /*
    Denotes a class containing a single set of adjustments that can be saved and restored from a database.
    In thesis phase the word "preset" is used for entity that are saved and restored independently from each other.
    When there is a conflict, we should use "feature preset" to refer to this concept.
    */
    public interface IFeaturePreset : IHasPresetIndex
    {
        /// <summary>
        /// The set of all adjustments in the feature preset in order by PositionIndex.
        /// </summary>
        IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; }
    }
}
