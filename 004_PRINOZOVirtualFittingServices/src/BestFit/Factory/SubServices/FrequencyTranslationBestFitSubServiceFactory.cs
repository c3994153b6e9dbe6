/*
 * Builds the frequency translation best fit sub-service, offered when best fit is supported and
 * the frequency translation feature is supported. On creation it reads an optional flag from the
 * context's service data entry for the best fit service and passes it to the sub-service as its
 * preset enable override.
 */
using System;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the FrequencyTranslation Best Fit sub-service
    /// </summary>
    public class FrequencyTranslationBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.IsFeatureSupported<IFrequencyTranslationFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Defaults to false, so a missing service entry, a missing key or an unparsable value
            // all leave the override off.
            var forcePresetEnableState = false;
            if (context.ServiceDataDictionary.ContainsKey("BestFitService"))
            {
                var bestfitService = context.ServiceDataDictionary["BestFitService"];
                bool forceFrequencyTranslationOff;
                // bool.TryParse accepts "true" or "false" in any letter case, so "TRUE" gives
                // true, while "1" or "yes" fail and keep the default false.
                if (bestfitService.AdditionalData.ContainsKey("ForceFrequencyTranslationOffDuringBestFit") &&
                    bool.TryParse(bestfitService.AdditionalData["ForceFrequencyTranslationOffDuringBestFit"],
                        out forceFrequencyTranslationOff))
                {
                    forcePresetEnableState = forceFrequencyTranslationOff;
                }
            }

            return new FrequencyTranslationBestFitSubService(forcePresetEnableState);
        }
    }
}
