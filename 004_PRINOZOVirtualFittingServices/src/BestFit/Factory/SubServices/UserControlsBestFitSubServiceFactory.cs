/*
 * Creates the user-controls best-fit sub-service and reports IUserControlsBestFitSubService as its
 * component type. IsComponentSupportedFor admits it only when best fit is supported and both a
 * user-controls and a fitting-configuration feature exist. CreateComponent fetches those features
 * with First, so it throws if called when that check would fail. An optional catalog id is read
 * from the "BestFitService" service data.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    public class UserControlsBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        public override Type ComponentType
        {
            get { return typeof(IUserControlsBestFitSubService); }
        }

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            int? catalogId = null;

            // An absent "BestFitService" entry gives null, and the catalog id then stays null.
            var serviceData = context.ServiceDataDictionary.ContainsKey("BestFitService") ? context.ServiceDataDictionary["BestFitService"] : null;

            if (serviceData != null && serviceData.AdditionalData.ContainsKey("CatalogIdForSettingUserControlDefaults"))
            {
                int catalogIdParsed;
                // With NumberStyles.Integer, "42" and " -7 " parse, but "4.2" or "abc" fail and
                // leave catalogId null instead of throwing.
                if (Int32.TryParse(serviceData.AdditionalData["CatalogIdForSettingUserControlDefaults"], NumberStyles.Integer, CultureInfo.InvariantCulture, out catalogIdParsed))
                {
                    catalogId = catalogIdParsed;
                }
            }

            // If several features implement an interface, First uses the earliest in
            // context.Features.
            return new UserControlsBestFitSubService(
                (IUserControlsFeature)context.Features.First(feature => feature is IUserControlsFeature),
                (IFittingConfigurationFeature)context.Features.First(feature => feature is IFittingConfigurationFeature),
                null,
                catalogId);
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // These Any checks mirror the First lookups in CreateComponent, which would otherwise
            // throw.
            return BestFitServiceFactory.IsBestFitSupported(context) &&
                   context.Features.Any(feature => feature is IUserControlsFeature) &&
                   context.Features.Any(feature => feature is IFittingConfigurationFeature);
        }
    }
}
