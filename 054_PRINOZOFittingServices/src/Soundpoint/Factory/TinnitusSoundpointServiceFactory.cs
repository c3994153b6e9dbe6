/*
 * Builds the four-segment tinnitus soundpoint service when the service data holds a
 * TinnitusSoundpoint entry, and reports no support on Piccolo firmware platforms. CreateComponent
 * deserializes the response point offsets JSON right away, so a missing key or malformed JSON
 * fails during creation. The service also receives a RAM/EEPROM parameter transformer,
 * inverse-distance-weighting interpolation and the context logger.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Soundpoint.Implementation;
using static PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatformExtensions;

namespace PRINOZO.Fitting.Services.Soundpoint.Factory
{
    public class TinnitusSoundpointServiceFactory : FittingServiceFactory
    {
        /// <summary>
        /// Service data key that gates IsComponentSupportedFor and selects the branch in
        /// CreateComponent.
        /// </summary>
        private const string _tinnitusSoundpoint = "TinnitusSoundpoint";
        private const string _responsePoints = "ResponsePointOffsets";

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Do not check RecipeExperienceLevel.
            // This service is supported for classic and experienced, but the provider (DynamicParameterProvider) will return null for experienced when building specialized treatments on combined devices

            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return false;
            }

            return context.ServiceDataDictionary.ContainsKey(_tinnitusSoundpoint);
        }

        public override Type ComponentType => typeof(ITinnitusSoundpointService);


        // ReSharper disable once FunctionComplexityOverflow
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Deserializes the entry's JSON into the response point list handed to the service.
            var responsePointSerializer = new JsonSerializer<List<ResponsePoint>>(false);

            if (context.ServiceDataDictionary.ContainsKey(_tinnitusSoundpoint))
            {
                var responseJson = context.ServiceDataDictionary[_tinnitusSoundpoint].AdditionalData[_responsePoints];
                var responsePoints = responsePointSerializer.DeserializeFromString(responseJson);

                return new FourSegmentTinnitusSoundpointService(
                    new FourSegmentTinnitusRamEepromParameterTransformer(),
                    new InverseDistanceWeightingInterpolationStrategy(),
                    responsePoints,
                    context.Logger);
            }

            // Reached only when the TinnitusSoundpoint key is missing, which
            // IsComponentSupportedFor rules out for callers that check it first.
            throw new InvalidOperationException(
                "The TinnitusSoundpointServiceFactory.IsComponentSupportedFor returned True, but the CreateDynamicComponentFor method does not know what dictionary key to look for.");
        }
    }
}
