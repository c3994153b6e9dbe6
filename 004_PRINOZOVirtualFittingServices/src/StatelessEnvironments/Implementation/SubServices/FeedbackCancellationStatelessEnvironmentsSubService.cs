/*
 * Contributes the feedback cancellation parameters to the stateless environments process.
 * FetchPositionMaps looks up the "Feedback Cancellation" feature data and builds three position
 * maps for the source preset, keeping them in fields. GetParametersToRead then reads those fields,
 * so its result reflects the most recent FetchPositionMaps call and should follow it. When the
 * feature data is absent, all three maps are reset to null. ApplyEnvironmentToParameters has an
 * empty body, so no destination values are changed here.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    public class FeedbackCancellationStatelessEnvironmentsSubService: IStatelessEnvironmentsSubService
    {
        private readonly IPositionMapFactory _positionMapFactory;
        /// <summary>
        /// Key looked up in the feature data dictionary passed to FetchPositionMaps; a dictionary
        /// without this exact key counts as the feature being absent.
        /// </summary>
        private const string _fbcFeatureDataKey = "Feedback Cancellation";

        /// <summary>
        /// Set by FetchPositionMaps and read by GetParametersToRead. They are null before the first
        /// fetch and after a fetch that found no feature data.
        /// </summary>
        private IPositionMap<FeedbackCancellationMode> _fbcModePositionMap;
        private IPositionMap<bool> _midFrequencyManagementPositionMap;
        private IPositionMap<bool> _motionAdaptationEnabledPosMap;

        /// <summary>
        /// A null override falls back to the shared PositionMapFactory.Common instance.
        /// </summary>
        public FeedbackCancellationStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;    
        }

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext, IList<string> contextsToRemove)
        {
            var parametersToRead = new List<ParameterIdentifier>();
            // An unsupported environment yields an empty list rather than null.
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                // A map may still be null here if the last fetch found no feature data. Each map
                // is passed to AddIfSupported as it stands, together with contextsToRemove.
                parametersToRead.AddIfSupported(_fbcModePositionMap, contextsToRemove);
                parametersToRead.AddIfSupported(_midFrequencyManagementPositionMap, contextsToRemove);
                parametersToRead.AddIfSupported(_motionAdaptationEnabledPosMap, contextsToRemove);
            }
            return parametersToRead;
        }

        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {
        }

        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration, int sourcePresetIndex, EnvironmentName environmentName)
        {
            // Resetting every map before returning stops maps from an earlier fetch from being
            // read by the next GetParametersToRead.
            if (!featureData.ContainsKey(_fbcFeatureDataKey))
            {
                _fbcModePositionMap = null;
                _midFrequencyManagementPositionMap = null;
                _motionAdaptationEnabledPosMap = null;
                return;
            }

            var feedbackCancellationFeatureData = featureData[_fbcFeatureDataKey];

            // The mode uses a string-based map typed by FeedbackCancellationMode, while the two
            // flags below use non-string bool maps. All three are built for sourcePresetIndex.
            _fbcModePositionMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<FeedbackCancellationMode>(feedbackCancellationFeatureData,
                      "FeedbackCancellationMode", presetConfiguration, sourcePresetIndex);

            _midFrequencyManagementPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(feedbackCancellationFeatureData,
                    "MidFrequencyManagementEnabled", presetConfiguration, sourcePresetIndex);

            _motionAdaptationEnabledPosMap = 
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(feedbackCancellationFeatureData,
                    "PrivateFbcImuMotionAdaptationEnable", presetConfiguration, sourcePresetIndex);
        }
    }
}
