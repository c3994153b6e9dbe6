using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class GainDependsOnReferenceTestGainRule : IAdjustmentPositionDependencyRule<int, int>
    {
        #region Public Methods

        /// <summary>
        /// Outside deserialization this rule does nothing, so later changes to the changing
        /// adjustment never move the affected one.
        /// </summary>
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            //The Gain only follows the Reference Test Gain while deserializing.
            if (positionChangeInfo.IsDeserializing)
            {
                // The null checks sit inside the branch, so null arguments are only reported while
                // deserializing.
                IAdjustment<int> referenceTestGainToSet = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
                IReadOnlyAdjustment<int> changedGainAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));

                //Set the affected adjustment to the closest enabled position of the changed one.
                referenceTestGainToSet.SetClosestEnabledPositionWithRounding(changedGainAdjustment.Position);
            }
        }

        #endregion
    }
}
