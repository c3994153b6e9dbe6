using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// Sub-service for the noise reduction group, read from the "Advanced Environment
    /// Classification" feature data. Its position maps are per-instance state set by
    /// FetchPositionMaps, so that call must come before GetParametersToRead and
    /// ApplyEnvironmentToParameters.
    /// </summary>
    public class AECStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
    {
        #region Member Variables

        /// <summary>
        /// Each map stays null when the device lacks the feature or the parameter; every later use
        /// checks for null, so a missing map means that parameter is neither read nor written.
        /// </summary>
        private IPositionMap<int> _machineNoiseGainReductionPositionMap;
        private IPositionMap<int> _monauralNoiseReductionPositionMap;
        private IPositionMap<PRINOZO.VirtualFitting.Features.AEC.NoiseReductionMode> _privateNoiseReductionModePositionMap;
        private IPositionMap<int> _transientNoiseReductionPositionMap;
        private IPositionMap<int> _windNoiseGainReductionPositionMap;
        private IPositionMap<bool> _damNoiseReductionPositionMap;

        private readonly IPositionMapFactory _positionMapFactory;
        private const string _featureDataKey = "Advanced Environment Classification";
        #endregion

        public AECStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            // With no override the shared common factory is used.
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
        }

        #region IStatelessEnvironmentsSubService

        /// <summary>
        /// The list is not filtered by environment here, unlike the other sub-services, so these
        /// parameters are listed whenever their maps exist.
        /// </summary>
        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext, IList<string> contextsToRemove)
        {
            var result = new List<ParameterIdentifier>();

            // Maps left null by FetchPositionMaps add nothing to the list.
            result.AddIfSupported(_machineNoiseGainReductionPositionMap, contextsToRemove);
            result.AddIfSupported(_monauralNoiseReductionPositionMap, contextsToRemove);
            result.AddIfSupported(_privateNoiseReductionModePositionMap, contextsToRemove);
            result.AddIfSupported(_transientNoiseReductionPositionMap, contextsToRemove);
            result.AddIfSupported(_windNoiseGainReductionPositionMap, contextsToRemove);
            result.AddIfSupported(_damNoiseReductionPositionMap, contextsToRemove);

            return result;
        }

        /// <summary>
        /// Each feature is written only when its map exists and the defaults lookup gives a value
        /// for this environment; a null default leaves the destination parameter as it was.
        /// </summary>
        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {
            //Noise Reduction
            if (_monauralNoiseReductionPositionMap != null)
            {
                // The map is passed in as well as the environment, so the default level can depend
                // on the positions this device supports.
                var defaultNoiseReductionLevel = AecEnvironmentsSubService.GetDefaultSpeechInNoiseReductionLevel(
                    environmentName, _monauralNoiseReductionPositionMap, null);
                if (defaultNoiseReductionLevel.HasValue)
                {
                    _monauralNoiseReductionPositionMap.ApplyPositionMapToParameters(defaultNoiseReductionLevel.Value,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }
            }


            //Machine Noise Gain Reduction Levels
            if (_machineNoiseGainReductionPositionMap != null)
            {
                // This lookup takes only the environment, so its result is not limited to the
                // positions the map offers.
                var defaultMachineLevel = AecEnvironmentsSubService.GetDefaultMachineGainReductionLevel(environmentName, null);
                if (defaultMachineLevel.HasValue)
                {
                    _machineNoiseGainReductionPositionMap.ApplyPositionMapToParameters(defaultMachineLevel.Value,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }
            }

            //Wind Noise Gain Reduction Levels
            if (_windNoiseGainReductionPositionMap != null)
            {
                // Like the speech-in-noise level, the wind default is chosen against the map's
                // supported positions.
                var defaultWindLevel = AecEnvironmentsSubService.GetDefaultWindGainReductionLevel(environmentName, _windNoiseGainReductionPositionMap, null);
                if (defaultWindLevel.HasValue)
                {
                    _windNoiseGainReductionPositionMap.ApplyPositionMapToParameters(defaultWindLevel.Value,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }
            }

            //Transient Noise Reduction Levels
            if (_transientNoiseReductionPositionMap != null)
            {
                var defaultNoiseReductionLevel = AecEnvironmentsSubService.GetDefaultTransientNoiseReductionLevel(environmentName, null);
                if (defaultNoiseReductionLevel.HasValue)
                {
                    _transientNoiseReductionPositionMap.ApplyPositionMapToParameters(defaultNoiseReductionLevel.Value,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }
            }

            // Intentially leaving out transient mode and transient t-value tuning
        }

        /// <summary>
        /// Rebuilds all six maps on every call, so they reflect the most recent feature data and
        /// source preset.
        /// </summary>
        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration, int sourcePresetIndex, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName)
        {
            // When the feature data lacks this group, every map is cleared, so no map from an
            // earlier call is used to read or write parameters.
            if (featureData.ContainsKey(_featureDataKey) == false)
            {
                _machineNoiseGainReductionPositionMap = null;
                _monauralNoiseReductionPositionMap = null;
                _privateNoiseReductionModePositionMap = null;
                _transientNoiseReductionPositionMap = null;
                _windNoiseGainReductionPositionMap = null;
                _damNoiseReductionPositionMap = null;

                return;
            }

            var featureDataInstance =
                featureData[_featureDataKey];

            _machineNoiseGainReductionPositionMap =
                _positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(
                    featureDataInstance,
                    "MachineNoiseGainReduction", presetConfiguration, sourcePresetIndex);

            _monauralNoiseReductionPositionMap =
                _positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(
                    featureDataInstance,
                    "MonauralNoiseReduction", presetConfiguration, sourcePresetIndex);

            // This map and the DAM map are read by GetParametersToRead but never written by
            // ApplyEnvironmentToParameters.
            _privateNoiseReductionModePositionMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<PRINOZO.VirtualFitting.Features.AEC.NoiseReductionMode>(
                    featureDataInstance, "PrivateNoiseReductionMode", presetConfiguration,
                    sourcePresetIndex); 

            _transientNoiseReductionPositionMap =
                _positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(
                    featureDataInstance,
                    "TransientNoiseReduction", presetConfiguration, sourcePresetIndex);

            _windNoiseGainReductionPositionMap =
                _positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(
                    featureDataInstance,
                    "WindNoiseGainReduction", presetConfiguration, sourcePresetIndex);

            _damNoiseReductionPositionMap = _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                    featureDataInstance, "PrivateUseDAMNoiseReduction", presetConfiguration,
                    sourcePresetIndex);
        }

        #endregion
    }
}
