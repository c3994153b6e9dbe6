/*
 * Makes one boolean adjustment follow another: Apply copies the changing position and leaves the
 * affected adjustment enabled only when that position is true.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdateT2IndicatorRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        #region Private Fields

        private static UpdateT2IndicatorRule _common;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// A shared instance, created on first access through ThreadSafe.LazyInit.
        /// </summary>
        public static UpdateT2IndicatorRule Common => ThreadSafe.LazyInit(ref _common, () => new UpdateT2IndicatorRule());

        #endregion Public Properties

        #region Public Methods

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // Enabling first and setting Enabled last means a change to true ends enabled at true,
            // and a change to false ends disabled at false.
            affectedAdjustment.Enabled = true;
            affectedAdjustment.Position = changingAdjustment.Position;
            affectedAdjustment.Enabled = changingAdjustment.Position;
        }

        #endregion Public Methods
    }
}
