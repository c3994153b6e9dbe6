using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// Sub-service for audio input: the signal configuration, phone streaming and coil or
    /// microphone attenuation maps from the "Audio Input Configuration" feature data.
    /// </summary>
    public class AudioInputStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
    {
        #region Member Variables

        private IPositionMap<SignalConfigurationMode> _signalConfigurationModePositionMap;
        private IPositionMap<PhoneStreamingMode> _e2EPhoneStreamingModePositionMap;
        private IPositionMap<TelecoilAndMicrophoneAttenuationLevel> _e2EMicrophoneAttenuationPositionMap;

        private readonly IPositionMapFactory _positionMapFactory;
        private const string _featureDataKey = "Audio Input Configuration";

        #endregion

        public AudioInputStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
        }

        #region IStatelessEnvironmentsSubService

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext, IList<string> contextsToRemove)
        {
            var result = new List<ParameterIdentifier>();

            // Parameters are listed only for environments the stateless service supports; for
            // others an empty list is returned.
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                result.AddIfSupported(_signalConfigurationModePositionMap, contextsToRemove);
                result.AddIfSupported(_e2EMicrophoneAttenuationPositionMap, contextsToRemove);
                // The phone streaming mode is read but never written by
                // ApplyEnvironmentToParameters.
                result.AddIfSupported(_e2EPhoneStreamingModePositionMap, contextsToRemove);
            }

            return result;
        }

        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {
            // Mask mode returns before anything is written, so none of the rules below reach it.
            if (environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.MaskMode)  // Don't do anything with mask mode
                return;

            // Mute writes only the signal configuration; the attenuation map is left unchanged.
            if (environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Mute && _signalConfigurationModePositionMap != null)
            {
                SignalConfigurationMode muteSignalConfigurationMode = SignalConfigurationMode.MuteAndDisabledMemory;
                _signalConfigurationModePositionMap.ApplyPositionMapToParameters(muteSignalConfigurationMode,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
            }

            // Only these seven environments set microphone-on, coil-off; any other environment
            // leaves the audio input parameters as they were.
            if (environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Crowd ||
                environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.SmallGroup ||
                environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Restaurant ||
                environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Outdoors ||
                environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Traffic ||
                environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Theatre ||
                environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Television)
            {
                // Each of the two writes checks its own map, so a device with only one of them
                // still gets that one.
                if (_e2EMicrophoneAttenuationPositionMap != null)
                {
                    var micOffAttenuation = TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
                    _e2EMicrophoneAttenuationPositionMap.ApplyPositionMapToParameters(micOffAttenuation,
                            destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }

                if (_signalConfigurationModePositionMap != null)
                {
                    var micOnCoilOffSignalConfigurationMode = SignalConfigurationMode.MicrophoneEnabledAndCoilDisabled;
                    _signalConfigurationModePositionMap.ApplyPositionMapToParameters(micOnCoilOffSignalConfigurationMode,
                            destinationPresetIndex, destinationPresetContext, destinationParameterValues);
                }
            }
        }

        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration, int sourcePresetIndex, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName)
        {
            // When the feature data lacks this group, all maps are cleared so no map from an
            // earlier call is used.
            if (featureData.ContainsKey(_featureDataKey) == false)
            {
                _signalConfigurationModePositionMap = null;
                _e2EPhoneStreamingModePositionMap = null;
                _e2EMicrophoneAttenuationPositionMap = null;

                return;
            }

            var featureDataInstance =
                featureData[_featureDataKey];

            _signalConfigurationModePositionMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<SignalConfigurationMode>(
                    featureDataInstance, "SignalConfiguration", presetConfiguration,
                    sourcePresetIndex);

            _e2EPhoneStreamingModePositionMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<PhoneStreamingMode>(
                    featureDataInstance, "Ear2EarPhoneStreamingMode", presetConfiguration,
                    sourcePresetIndex);

            _e2EMicrophoneAttenuationPositionMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<TelecoilAndMicrophoneAttenuationLevel>(
                    featureDataInstance, "Ear2EarCoilAndPhoneMicrophoneAttenuation", presetConfiguration,
                    sourcePresetIndex);
        }

        #endregion
    }
}
