/*
 * Keeps a telephone memory index in step with an environment adjustment. An automatic environment
 * selects the preset index given at construction. Leaving automatic moves a selection that still
 * points at that index back to 0, and any other selection is kept.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class GmrMemoryIndexDependsOnEnvironment : IAdjustmentPositionDependencyRule<ComponentFramework.Data.EnvironmentName, int>
    {
        /// <summary>
        /// Index of the preset this rule serves, fixed when the rule is constructed.
        /// </summary>
        private int _presetIndex;

        public GmrMemoryIndexDependsOnEnvironment(int presetIndex)
        {
            _presetIndex = presetIndex;
        }

        /// <see cref="IAdjustmentPositionDependencyRule{T,K}.Apply"/>
        /// <param name="changingAdjustment">environment adjustment</param>
        /// <param name="positionChangeInfo"> not in use</param>
        /// <param name="affectedAdjustment">A memory selection for telephone presets </param>
        public void Apply(IReadOnlyAdjustment<ComponentFramework.Data.EnvironmentName> changingAdjustment,
                        PositionChangedEventArgs<ComponentFramework.Data.EnvironmentName> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var environmentPosition = changingAdjustment.Position;
            var telephoneMemoryIndexAdjustment = affectedAdjustment;


            // Example with a preset index of 2: an automatic environment sets the index to 2. A
            // non-automatic environment with index 2 resets it to 0, while index 1 stays 1.
            if (environmentPosition.IsAutomaticEnvironment)
            {
                telephoneMemoryIndexAdjustment.Position = _presetIndex;
            }
            else if (telephoneMemoryIndexAdjustment.Position == _presetIndex)
            {
                telephoneMemoryIndexAdjustment.Position = 0; // first position
            }
        }
    }

}
