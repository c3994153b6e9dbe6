/*
 * Builds the four-segment Meco soundpoint service when the service data holds a Soundpoint4 entry,
 * and reports no support on Piccolo firmware platforms. IsComponentSupportedFor gates the factory.
 * CreateComponent combines a compression firmware feature parameter provider,
 * inverse-distance-weighting interpolation, the context logger and a deferred loader that reads
 * the response point offsets JSON from that entry.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Soundpoint;
using PRINOZO.Fitting.Services.Soundpoint.Implementation;
using static PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatformExtensions;

namespace PRINOZO.Fitting.Services.Soundpoint.Factory
{
    public class MecoSoundpointServiceFactory : FittingServiceFactory
    {
        /// <summary>
        /// Service data key whose presence both enables this factory and selects the branch in
        /// CreateComponent.
        /// </summary>
        private const string _soundpoint4 = "Soundpoint4";
        /// <summary>
        /// Key in the entry's AdditionalData that holds the response point list as JSON.
        /// </summary>
        private const string _responsePoints = "ResponsePointOffsets";

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Do not check RecipeExperienceLevel.
            // This service is supported for classic and experienced, but the provider (DynamicParameterProvider) will return null for experienced when building specialized treatments on combined devices

            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return false;
            }

            return context.ServiceDataDictionary.ContainsKey(_soundpoint4);
        }

        public override Type ComponentType => typeof(IMecoSoundpointService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            var featureParameterProvider = new SoundpointCompressionFirmwareFeatureParameterProvider();
            var interpolationStrategy = new InverseDistanceWeightingInterpolationStrategy();

            if (context.ServiceDataDictionary.ContainsKey(_soundpoint4))
            {
                // The lambda reads the dictionary and deserializes on every call, not here. A
                // missing ResponsePointOffsets key or malformed JSON therefore fails only when the
                // service invokes the loader, not when the component is created.
                Func<IReadOnlyList<ResponsePoint>> loadResponsePoints = () =>
                {
                    var dataDictionary = context.ServiceDataDictionary[_soundpoint4];
                    var responsePointsJson = dataDictionary.AdditionalData[_responsePoints];

                    var responsePointsSerializer =
                        new JsonSerializer<List<ResponsePoint>>(false);

                    var responsePoints = responsePointsSerializer.DeserializeFromString(responsePointsJson);

                    return responsePoints;
                };

                return new FourSegmentMecoSoundpointService(
                    featureParameterProvider,
                    loadResponsePoints,
                    interpolationStrategy,
                    context.Logger);
            }

            // Reached only when the Soundpoint4 key is absent, which IsComponentSupportedFor rules
            // out for callers that check it first.
            throw new InvalidOperationException(
                "The SoundpointServiceFactory.IsComponentSupportedFor returned True, but the CreateDynamicComponentFor method does not know what dictionary key to look for.");
        }
    }
}
