/*
 * Writes the value the device should use for the disable offline mode function into each matching
 * press position in the shared dictionary. The value depends on whether the aid is paired and,
 * when the map has per-side columns, on the fitting side. For each position,
 * GetOfflineModeParameterValue picks a parameter identifier, finds its column in the position map,
 * and reads the DisableOfflineMode entry's value in that column. The extended press up and down
 * positions are only written as a pair, while the single extended press position is handled on its
 * own. Pairing status is read once per Apply and used for every position.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Rule to handle private E2E sync for disable offline mode user control.
    /// </summary>
    public class PrivateE2ESyncForDisableOfflineModeRule
    {
        /// <summary>
        /// Keyed position data shared with the caller; Apply writes ParameterValue on entries found
        /// here and adds or removes none.
        /// </summary>
        private IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> _positionDataObjects;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Constructs the rule
        /// </summary>
        /// <param name="fittingConfigurationFeature">fitting config feature</param>
        /// <param name="positionDataObject">dictionary of position data</param>
        public PrivateE2ESyncForDisableOfflineModeRule(IFittingConfigurationFeature fittingConfigurationFeature, IReadOnlyDictionary<UserControlPositionDataKey, IUserControlPositionData> positionDataObject)
        {
            _positionDataObjects = positionDataObject.ThrowIfNull(nameof(positionDataObject));
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
        }

        /// <summary>
        /// Apply rule
        /// </summary>
        public void Apply()
        {
            var isPatientPaired = _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired();

            // Up and down are written only when both keys exist and both values resolve, so one
            // direction is never changed without the other.
            if (_positionDataObjects.TryGetValue(UserControlPositionDataKey.ExtendedPressUpDisableOfflineMode, out var upDisableOfflineMode)
                && _positionDataObjects.TryGetValue(UserControlPositionDataKey.ExtendedPressDownDisableOfflineMode, out var downDisableOfflineMode))
            {
                var upValue = GetOfflineModeParameterValue(upDisableOfflineMode.PositionMap, isPatientPaired);
                var downValue = GetOfflineModeParameterValue(downDisableOfflineMode.PositionMap, isPatientPaired);

                if (upValue != null && downValue != null)
                {
                    upDisableOfflineMode.ParameterValue = upValue;
                    downDisableOfflineMode.ParameterValue = downValue;
                }
            }

            if (_positionDataObjects.TryGetValue(UserControlPositionDataKey.ExtendedPressDisableOfflineMode, out var pressDisableOfflineMode))
            {
                var pressValue = GetOfflineModeParameterValue(pressDisableOfflineMode.PositionMap, isPatientPaired);

                if (pressValue != null)
                {
                    pressDisableOfflineMode.ParameterValue = pressValue;
                }
            }
        }

        /// <summary>
        /// Returns null when the chosen identifier has no column in the map or the map has no
        /// DisableOfflineMode entry, and callers then leave ParameterValue unchanged.
        /// </summary>
        private string GetOfflineModeParameterValue(IPositionMap<UserControlFunction> positionMap, bool isPaired)
        {
            string offlineModeParameter;

            if (isPaired)
            {
                // Left E2E
                if (positionMap.ParameterIdentifiers.Contains<ParameterIdentifier>("#E2ELeft"))
                {
                    // Per-side columns are detected only by the presence of "#E2ELeft"; for
                    // example, a paired right-side aid with that column reads "#E2ERight".
                    offlineModeParameter = _fittingConfigurationFeature.Side.Position == HearingAidSide.Left ?
                        "#E2ELeft" : "#E2ERight";
                }
                else
                {
                    offlineModeParameter = "#E2EEnable";
                }
            }
            else
            {
                // The unpaired branch follows the same scheme with the "#NoE2E" identifiers.
                if (positionMap.ParameterIdentifiers.Contains<ParameterIdentifier>("#NoE2ELeft"))
                {
                    offlineModeParameter = _fittingConfigurationFeature.Side.Position == HearingAidSide.Left ?
                        "#NoE2ELeft" : "#NoE2ERight";
                }
                else
                {
                    offlineModeParameter = "#NoE2E";
                }
            }

            var offlineModeParameterIndex = positionMap.GetParameterIndex(offlineModeParameter);
            var offlineModeType = new UserControlFunction("DisableOfflineMode");
            // An index of -1 means the identifier is not in the map's parameter list.
            if (offlineModeParameterIndex > -1 && positionMap.ContainsPosition(offlineModeType))
            {
                return positionMap[offlineModeType].ParameterValues[offlineModeParameterIndex].ToString();
            }

            return null;
        }
    }
}
