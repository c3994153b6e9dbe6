using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// Sub-service for directionality mode, Directionality+, immersion directionality and motion
    /// adaptation, read from the "Directionality" feature data.
    /// </summary>
    public class DirectionalityStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
    {
        #region Member Variables

        private IPositionMap<DirectionalityMode> _directionalityModePosMap;
        private IPositionMap<bool> _directionalityPlusPosMap;
        private IPositionMap<bool> _immersionDirectionalityPosMap;
        private IPositionMap<bool> _motionAdaptationEnabledPosMap;

        private readonly IPositionMapFactory _positionMapFactory;

        #endregion

        public DirectionalityStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
        }

        #region IStatelessEnvironmentsSubService

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext, IList<string> contextsToRemove)
        {
            var result = new List<ParameterIdentifier>();

            // Parameters are listed only for supported environments; for others an empty list is
            // returned.
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                result.AddIfSupported(
                    _directionalityModePosMap,
                    contextsToRemove);
                result.AddIfSupported(
                    _directionalityPlusPosMap,
                    contextsToRemove);
                result.AddIfSupported(
                    _immersionDirectionalityPosMap,
                    contextsToRemove);
                result.AddIfSupported(_motionAdaptationEnabledPosMap, contextsToRemove);
            }

            return result;
        }

        // Directionality specific behavior
        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {
            // Directionality mode
            if (_directionalityModePosMap != null)
            {
                // The default mode depends on both the environment and the modes this device's map
                // supports; null means no mode is written and the dependent settings below are
                // skipped too.
                var defaultDirectionalityMode = DirectionalityEnvironmentsSubService.GetDefaultDirectionalityMode(environmentName, _directionalityModePosMap);
                if (defaultDirectionalityMode != null)
                {
                    _directionalityModePosMap.ApplyPositionMapToParameters(defaultDirectionalityMode,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);

                    // Motion adaptation is forced off for every mode except Adaptive and Dynamic.
                    // For those two it is left as it was and never turned on here.
                    if (_motionAdaptationEnabledPosMap != null
                        && !defaultDirectionalityMode.IsAnyOf(DirectionalityMode.Adaptive,
                            DirectionalityMode.Dynamic))
                    {
                        _motionAdaptationEnabledPosMap.ApplyPositionMapToParameters(false,
                            destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                    }

                    // Apply Directionality+, independent of whether the main setting is available. But accessed when turned off only.
                    // That is, if we want it on, we set the main setting (Directionality) to the required value, and we set Dir.+ on
                    // at the same time. If we want it off then only if the main directionality is overridden to something else.
                    if (_directionalityPlusPosMap != null)
                    {
                        // The Directionality+ default depends only on the chosen mode, not on the
                        // environment.
                        var directionalityPlusDefault =
                                DirectionalityEnvironmentsSubService.GetDefaultDirectionalityPlusValue(
                                    defaultDirectionalityMode);
                        // Only an explicit false is written; a true or null default leaves
                        // Directionality+ as it was.
                        if (directionalityPlusDefault == false)
                        {
                            var defaultDirectionalityPlusValue =
                                DirectionalityEnvironmentsSubService.GetDefaultDirectionalityPlusValue(
                                    defaultDirectionalityMode);
                            if (defaultDirectionalityPlusValue != null)
                            {
                                _directionalityPlusPosMap.ApplyPositionMapToParameters(
                                        defaultDirectionalityPlusValue.Value,
                                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                            }
                        }
                    }
                }
            }

            // Immersion directionality
            if (_immersionDirectionalityPosMap != null)
            {
                // Immersion directionality does not depend on the directionality mode map, so it
                // is applied even when no mode was written.
                var immersionDirectionalityValue = DirectionalityEnvironmentsSubService.GetDefaultImmersionDirectionalityValue(environmentName);
                if (immersionDirectionalityValue != null)
                {
                    _immersionDirectionalityPosMap.ApplyPositionMapToParameters(immersionDirectionalityValue.Value,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }
            }
        }
        // End directionality specific behavior

        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration, int sourcePresetIndex, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName)
        {
            // When the feature data lacks this group, all four maps are cleared so no map from an
            // earlier call is used.
            if (featureData.ContainsKey("Directionality") == false)
            {
                _directionalityModePosMap = null;
                _directionalityPlusPosMap = null;
                _immersionDirectionalityPosMap = null;
                _motionAdaptationEnabledPosMap = null;

                return;
            }

            var featureDataInstance =
                featureData["Directionality"];

            // Fetch the PositionMaps we want to use
            _directionalityModePosMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<DirectionalityMode>(
                    featureDataInstance, "Directionality", presetConfiguration,
                    sourcePresetIndex);

            _directionalityPlusPosMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                    featureDataInstance, "DirectionalityPlus", presetConfiguration,
                    sourcePresetIndex);

            _immersionDirectionalityPosMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                    featureDataInstance, "ImmersionDirectionality", presetConfiguration,
                    sourcePresetIndex);

            _motionAdaptationEnabledPosMap =
                _positionMapFactory.
                    CreateNonStringBasedPositionMapIfExists<bool>(
                        featureDataInstance, "PrivateDirectionalityImuMotionAdaptationEnable", presetConfiguration,
                        sourcePresetIndex);
        }

        #endregion
    }
}
