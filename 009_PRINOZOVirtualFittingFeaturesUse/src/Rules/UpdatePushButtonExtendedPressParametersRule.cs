namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    using Framework.PositionMaps;
    using FittingConfiguration;
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Updates the extended press specific parameters - extended press, extended press release and extended press hold.
    /// </summary>
    public class UpdatePushButtonExtendedPressParametersRule : UpdateUserControlParmetersRuleBase
    {
        private readonly IGestureAdjustment _extendedPressAdjustment;
        private readonly bool _supportsHoldParameters;

        /// <summary>
        /// Instanziates a new instance of rule
        /// </summary>
        /// <param name="positionDataObjects">User control position data objects dictionary</param>
        /// <param name="extendedPressAdjustment">The gesture adjustment to update</param>
        /// <param name="fittingConfigurationFeature">Fitting configuration feature</param>
        /// <param name="supportsHoldParameters">Indicates whether the hearing aid supports the hold parameters</param>
        /// <exception cref="ArgumentException">If supports hold parameters is true and the push and hold data objects are not provided</exception>
        public UpdatePushButtonExtendedPressParametersRule(
            IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObjects,
            IGestureAdjustment extendedPressAdjustment, 
            IFittingConfigurationFeature fittingConfigurationFeature,
            bool supportsHoldParameters) : base(positionDataObjects, fittingConfigurationFeature)
        {
            _extendedPressAdjustment = extendedPressAdjustment.ThrowIfNull(nameof(extendedPressAdjustment));
            _supportsHoldParameters = supportsHoldParameters;

            // Fails at construction, not in Apply, when the device claims hold support but the
            // hold entry is missing.
            if (_supportsHoldParameters && !positionDataObjects.ContainsKey(UserControlPositionDataKey.ExtendedPressHold))
            {
                throw new ArgumentException("Device says it should support Push and Hold adjustment, but its missing from the template.");
            }
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="isDeserializing">Indiates whether the rule should be executed or not.</param>
        public override void Apply(bool isDeserializing)
        {
            // Parameters are not written while loading, so the loaded parameter values are kept.
            if (isDeserializing)
            {
                return;
            }

            // ExtendedPress is written before ExtendedPressHold, and both use the same adjustment.
            UpdateParameter(UserControlPositionDataKey.ExtendedPress, _extendedPressAdjustment, false);

            if (_supportsHoldParameters)
            {
                UpdateParameter(UserControlPositionDataKey.ExtendedPressHold, _extendedPressAdjustment, false);
            }

            // When the extended press is Disabled and a short press exists, the release copies the
            // short press value. The ExtendedPressRelease key must then be present, or the indexer
            // throws.
            if (_extendedPressAdjustment.Position == UserControlFunction.Disabled &&
                _positionDataObjects.TryGetValue(UserControlPositionDataKey.ShortPress, out var shortPressPositionData))
            {
                _positionDataObjects[UserControlPositionDataKey.ExtendedPressRelease].ParameterValue = shortPressPositionData.ParameterValue;
            }
            else
            {
                UpdateParameter(UserControlPositionDataKey.ExtendedPressRelease, _extendedPressAdjustment, false);
            }
        }
    }
}
