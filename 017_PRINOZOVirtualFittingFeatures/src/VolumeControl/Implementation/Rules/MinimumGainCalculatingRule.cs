/*
 * Shared base for the minimum-gain rules. GetNewMinimumGain centres a window of the given range on
 * the current Gain and returns the bottom of that window, clamped to Gain's first map position.
 */
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

    public abstract class MinimumGainCalculatingRule
    {
        #region Methods

        public int GetNewMinimumGain(int currentRange, IReadOnlyAdjustment<int> gainAdjustment)
        {
            int currentGain = gainAdjustment.Position;
            int gainMinPosition = gainAdjustment.PositionMap.OrderedPositions.First();
            int gainMaxPosition = gainAdjustment.PositionMap.OrderedPositions.Last();

            //Half, rounded downwards.
            int downRange = currentRange / 2;

            int newMinGain = currentGain - downRange;
            // Unless equal steps are required, a window whose top would reach Gain's last position
            // is moved down to end there. Example: gain 18, range 10, last position 20 gives 18 +
            // 5 >= 20, so the result is 20 - 10 = 10 rather than 13.
            if (currentGain + downRange >= gainMaxPosition && !_requiresEqualNumberOfStepsUpAndDown)
            {
                newMinGain = gainMaxPosition - currentRange;
            }

            // This is a lower clamp only; there is no upper clamp.
            if (newMinGain < gainMinPosition)
            {
                newMinGain = gainMinPosition;
            }

            return newMinGain;
        }

        #endregion


        #region Constructors

        public MinimumGainCalculatingRule(bool requiresEqualNumberOfStepsUpAndDown)
        {
            _requiresEqualNumberOfStepsUpAndDown = requiresEqualNumberOfStepsUpAndDown;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Set per instance by the constructor.
        /// </summary>
        private readonly bool _requiresEqualNumberOfStepsUpAndDown;

        #endregion
    }
}
