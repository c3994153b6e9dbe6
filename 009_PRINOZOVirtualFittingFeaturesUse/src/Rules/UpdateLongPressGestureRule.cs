using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Update the long press gesture.
    /// </summary>
    public class UpdateLongPressGestureRule : UpdateGestureFromParameterRuleBase
    {
        private readonly IGestureAdjustment _gestureAdjustment;
        private readonly IUserControlPositionData _longPressPositionData;

        /// <summary>
        /// Constructs an update for long press gesture rule.
        /// </summary>
        /// <param name="gestureAdjustment"> Gesture adjustment to store long press in. </param>
        /// <param name="longPressPositionData"> Long press information to translate into a position. </param>
        /// <param name="fittingConfigurationFeature">The fitting configuration.</param>
        /// <param name="functionsWhereE2EShouldBeForcedOn">Any functions where E2E should be forced on; pass in empty collection if none</param>
        public UpdateLongPressGestureRule(IGestureAdjustment gestureAdjustment,
            IUserControlPositionData longPressPositionData,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn) :
            base(fittingConfigurationFeature, functionsWhereE2EShouldBeForcedOn)
        {
            _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
            _longPressPositionData = longPressPositionData.ThrowIfNull(nameof(longPressPositionData));
        }
        
        /// <inheritdoc />
        public override void Apply()
        {
            var longPressParameterValue = _longPressPositionData.ParameterValue;
            // usedE2E is not used because a long press keeps no E2E position.
            var selectedFunction = GetFirstMatchingPosition(_longPressPositionData.PositionMap, longPressParameterValue, out var usedE2E);

            // The function is enabled before it is selected, so a Disabled fallback is also made
            // selectable.
            _gestureAdjustment.PositionMap[selectedFunction].Enabled = true;
            _gestureAdjustment.Position = selectedFunction;
        }
    }
}
