using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    /// <summary>
    /// When applyed, sets the Attenuation Limit to be at least as high as Minimum Gain.
    /// This is used initially to put the OML at the same state it was in before the Gain adjustments were moved to feature packs
    /// </summary>
    public class InitialAttenuationLimitDependsOnGainPositionRule : IAdjustmentPositionDependencyRule<int, int>
    {
        #region Public Methods

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Enabling temporarily lets the position be written even when the adjustment is
            // disabled; the finally restores the caller's state even if the set throws.
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IAdjustment<int> oldAdjustment = affectedAdjustment;
            IReadOnlyAdjustment<int> newAdjustment = changingAdjustment;

            bool initialEnabled = oldAdjustment.Enabled;
            oldAdjustment.Enabled = true;

            try
            {
                //Initially value is the desired position
                int newPosition = _minimumGainAdjustment.Position - newAdjustment.Position;
                //Make sure it is in bounds.
                int maxEnabledPositionInMap = oldAdjustment.PositionMap.FindMaxEnabledPosition();
                // Math.Max raises the value to at least the highest enabled position. Example:
                // minimum gain 10, gain 25 gives -15, then the highest enabled position if that is
                // larger.
                newPosition = Math.Max(newPosition, maxEnabledPositionInMap);

                oldAdjustment.Position = newPosition;
            }
            finally
            {
                oldAdjustment.Enabled = initialEnabled;
            }
        }

        #endregion

        #region Constructors

        public InitialAttenuationLimitDependsOnGainPositionRule(IReadOnlyAdjustment<int> minimumGainAdjustment)
        {
            minimumGainAdjustment.ThrowIfNull(nameof(minimumGainAdjustment));
            _minimumGainAdjustment = minimumGainAdjustment;
        }

        #endregion

        #region Private Members

        private readonly IReadOnlyAdjustment<int> _minimumGainAdjustment;

        #endregion
    }

}
