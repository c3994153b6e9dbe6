using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.PresetLinking
{
    /// <summary>Defines an API to manage preset linking.</summary>
    public interface IPresetLinkingFeature : IFeature, IHasFeaturePresets<IPresetLinkingFeaturePreset>, ISerializable
    {
        /// <summary>
        /// Gets the value indicating whether the one-way preset linking is enabled. 
        /// When one-way link is enabled, no adjustment level is allowed to increase in presets that are linked.
        /// </summary> 
        IAdjustment<bool> IsOneWayPresetLinkingActive { get; }

        /// <summary>
        /// Gets a list of indexes that are linked when preset linking is on for this side, compared to configured status
        /// of preset linking vector; an empty array is returned when this side's feature is in the SuspendingValidation state. 
        /// </summary>
        /// <returns>The a list of presets that are linked; will default to global preset.</returns>
        IReadOnlyList<int> GetLinkedPresetIndexes();

        /// <summary>
        /// Gets a value indicating whether there is at least two linked presets enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if there is at least two linked presets enabled; otherwise, <c>false</c>.
        /// </value>
        bool HasAtLeastTwoLinkedPresets { get; }
    }
}
