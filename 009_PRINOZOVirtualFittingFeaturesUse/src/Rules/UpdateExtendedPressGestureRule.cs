/*
 * Resolves the extended press gesture from the parameter values stored in the extended press,
 * extended press release and short press position data. The base class's GetFirstMatchingPosition
 * turns each stored value into a function and reports whether the E2E column matched. A binaural
 * composite result is checked against the short press result, and when both are composites of the
 * same kind it is replaced by a single-side direction chosen by the fitting side. The chosen
 * function is enabled in the gesture's map, the E2E position is derived from the extended press
 * and release matches, and the gesture position is set last.
 */
namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Extensions.System;
    using Framework.PositionMaps;
    using FittingConfiguration;
    using System.Collections.Generic;

    /// <summary>
    /// Update the extended press gesture.
    /// </summary>
    public class UpdateExtendedPressGestureRule : UpdateGestureFromParameterRuleBase
    {
        /// <summary>
        /// Receives the resolved function and E2E position; all four dependencies are required and
        /// null throws in the constructor.
        /// </summary>
        private readonly IGestureAdjustment _gestureAdjustment;
        private readonly IUserControlPositionData _extendedPressPositionData;
        private readonly IUserControlPositionData _extendedPressReleasePositionData;
        private readonly IUserControlPositionData _shortPressPositionData;

        /// <summary>
        /// Constructs an update for extended press gesture rule.
        /// </summary>
        /// <param name="gestureAdjustment"> Gesture adjustment to store extended press in. </param>
        /// <param name="extendedPressPositionData"> Extended press information to translate into a position. </param>
        /// <param name="extendedPressReleasePositionData">  Extended press release information to translate into a position. </param>
        /// <param name="shortPressPositionData"> Short press information to translate into a position. </param>
        /// <param name="fittingConfigurationFeature"><see cref="IFittingConfigurationFeature"/> used to check for aid paired</param>
        /// <param name="functionsWhereE2EShouldBeForcedOn">Any functions where E2E should be forced on; pass in empty collection if none</param>
        public UpdateExtendedPressGestureRule(IGestureAdjustment gestureAdjustment,
           IUserControlPositionData extendedPressPositionData,
            IUserControlPositionData extendedPressReleasePositionData,
            IUserControlPositionData shortPressPositionData,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IReadOnlyCollection<UserControlFunctionType> functionsWhereE2EShouldBeForcedOn) :
            base(fittingConfigurationFeature, functionsWhereE2EShouldBeForcedOn)
        {
            _gestureAdjustment = gestureAdjustment.ThrowIfNull(nameof(gestureAdjustment));
            _extendedPressPositionData = extendedPressPositionData.ThrowIfNull(nameof(extendedPressPositionData));
            _extendedPressReleasePositionData = extendedPressReleasePositionData.ThrowIfNull(nameof(extendedPressReleasePositionData));
            _shortPressPositionData = shortPressPositionData.ThrowIfNull(nameof(shortPressPositionData));
        }
        
        /// <inheritdoc />
        public override void Apply()
        {
            var extendedPressParameterValue = _extendedPressPositionData.ParameterValue;
            // usedE2E is true when the match came from an E2E column rather than the non-E2E one;
            // it feeds the E2E position at the end.
            var selectedFunction = GetFirstMatchingPosition(_extendedPressPositionData.PositionMap, extendedPressParameterValue, out var usedE2E);

            if (selectedFunction.IsBinauralCompositeVolumeControlDirection() || selectedFunction.IsBinauralCompositeTinnitusLevelControlDirection())
            {
                // Composite parameter is enabled for both ear volumes: need to resolve between Vol+LowerU or Vol+RaiseD.
                var shortPressParameterValue = _shortPressPositionData.ParameterValue;
                // The short press is resolved the same way, only so its function can be compared
                // with the extended press result.
                var shortPressFunction = GetFirstMatchingPosition(_shortPressPositionData.PositionMap, shortPressParameterValue, out var shortPressUsedE2E);

                // To resolve this, whichever doesn't match short press is what should be used for extended press (opposite direction than short press).
                // Except in the case where only one of the directions is that composte (ex: Right for left volume)
                if (shortPressFunction != selectedFunction)
                {
                    // Replacement happens only when both results are composites of the same kind,
                    // either both volume or both tinnitus; otherwise the composite result is kept
                    // as is.
                    if ((shortPressFunction.IsCompositeVolumeControlDirection() && selectedFunction.IsCompositeVolumeControlDirection()) ||
                        (shortPressFunction.IsCompositeTinnitusLevelControlDirection() && selectedFunction.IsCompositeTinnitusLevelControlDirection()))
                    {
                        // Matching on the string form of the function selects which single-side
                        // direction replaces the composite.
                        var selectedFunctionName = (string)selectedFunction;
                        if (selectedFunctionName == (string)UserControlFunction.VolumeRightRaiseLeftLower)
                        {
                            // Side comes from the base class and is read from the fitting
                            // configuration once, then cached. For example,
                            // VolumeRightRaiseLeftLower on a left aid becomes VolumeUpDown.
                            // usedE2E is cleared because the result is now a one-side function.
                            selectedFunction = Side == Side.Left ?
                                UserControlFunction.VolumeUpDown :
                                UserControlFunction.VolumeDownUp;
                            usedE2E = false;
                        }
                        else if (selectedFunctionName == (string)UserControlFunction.VolumeLeftRaiseRightLower)
                        {
                            selectedFunction = Side == Side.Left ?
                                UserControlFunction.VolumeDownUp :
                                UserControlFunction.VolumeUpDown;
                            usedE2E = false;
                        }
                        else if (selectedFunctionName == (string)UserControlFunction.AccessoryVolumeRightRaiseLeftLower)
                        {
                            selectedFunction = Side == Side.Left ?
                                UserControlFunction.AccessoryVolumeUpDown :
                                UserControlFunction.AccessoryVolumeDownUp;
                            usedE2E = false;
                        }
                        else if (selectedFunctionName == (string)UserControlFunction.AccessoryVolumeLeftRaiseRightLower)
                        {
                            selectedFunction = Side == Side.Left ?
                                UserControlFunction.AccessoryVolumeDownUp :
                                UserControlFunction.AccessoryVolumeUpDown;
                            usedE2E = false;
                        }
                        else if (selectedFunctionName == (string)UserControlFunction.TinnitusRightRaiseLeftLower)
                        {
                            selectedFunction = Side == Side.Left ?
                                UserControlFunction.TinnitusUpDown :
                                UserControlFunction.TinnitusDownUp;
                            usedE2E = false;
                        }
                        else if (selectedFunctionName == (string)UserControlFunction.TinnitusLeftRaiseRightLower)
                        {
                            selectedFunction = Side == Side.Left ?
                                UserControlFunction.TinnitusDownUp :
                                UserControlFunction.TinnitusUpDown;
                            usedE2E = false;
                        }
                    }
                }
            }

            // Enables the chosen function's entry before it is assigned as the position at the
            // end; when nothing matched, this is the Disabled entry.
            _gestureAdjustment.PositionMap[selectedFunction].Enabled = true;

            // Gestures without an E2E adjustment skip the E2E step entirely and only get their
            // position set.
            if (_gestureAdjustment.EarToEarAdjustment != null)
            {
                // Captures the gesture's own Enabled value, which is written to the E2E adjustment
                // after its Position is set.
                var earToEarEnabled = _gestureAdjustment.Enabled;
                _gestureAdjustment.EarToEarAdjustment.Enabled = true;

                var extendedPressReleaseParameterValue = _extendedPressReleasePositionData.ParameterValue;
                var selectedReleaseFunction = GetFirstMatchingPosition(_extendedPressReleasePositionData.PositionMap, extendedPressReleaseParameterValue, out var releaseUsedE2E);
                // && binds before ||, so this is (release matched via E2E and is not Disabled) or
                // the extended press itself used E2E. For example, a non-E2E extended press match
                // with a release that matched a real function through E2E gives true.
                var desiredE2EPositionState = releaseUsedE2E && selectedReleaseFunction != UserControlFunction.Disabled || usedE2E;
                _gestureAdjustment.EarToEarAdjustment.Position = desiredE2EPositionState;

                _gestureAdjustment.EarToEarAdjustment.Enabled = earToEarEnabled;
            }

            // The position is set after the map entry and E2E state, so it points at an entry
            // already enabled at 368.
            _gestureAdjustment.Position = selectedFunction;
        }
    }
}
