using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Checks manufacturing variation packages against a hearing aid configuration.
    /// </summary>
    public static class ManufacturingVariationDataProviderExtensions
    {
        /// <summary>
        /// Checks whether a specific variation package is supported by the specified hearing aid configuration.  If it is not, reports all logical
        /// parameter interface parameters which could be loaded as part of the variation packages.
        ///
        /// Results:
        ///     Supported, parameter list empty -> Variation package *is* supported for the specified hearing aid configuration.
        ///     Not supported, parameter list not empty -> Variation package *is not* supported for the specified hearing aid configuration and all of its parameters mean that pre-loading the hearing aid with logical parameters is unreliable.
        /// </summary>
        /// <param name="instance">Instance on which to invoke the method.</param>
        /// <param name="hearingAidConfiguration">Hearing aid configuration to check against.</param>
        /// <param name="variationPackageId">Variation package ID to search for.</param>
        /// <returns>The affected parameters and whether the variation package is supported.</returns>
        public static (IReadOnlyCollection<ParameterIdentifier> Parameters, bool IsSupported) GetIsVariationPackageSupportedAndAffectedParameters(this IManufacturingVariationDataProvider instance, IHearingAidConfiguration hearingAidConfiguration, int variationPackageId)
        {
            // Argument validation
            instance.ThrowIfNull(nameof(instance));
            // Both arguments are checked before the zero case, so a null configuration throws even
            // for ID 0.
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));

            // Handle special case -- if there is no variation package ID, we're trying to reset everything, which is always supported, so return an empty list of affected parameters
            if (variationPackageId == 0)
            {
                // ID 0 never consults the provider and always reports supported with no affected
                // parameters.
                return (Array.Empty<ParameterIdentifier>(), true);
            }

            // Get list of all valid variation packages and determine if the selected one is included in it
            var validVariationPackages = instance.GetValidManufacturingVariationPackages(hearingAidConfiguration);

            // Early out if the current package is supported for this hearing aid configuration
            if (validVariationPackages.Any(x => x == variationPackageId))
            {
                // Supported results always carry an empty list; the parameter list is only filled
                // when unsupported.
                return (Array.Empty<ParameterIdentifier>(), true);
            }

            // Otherwise, let the caller know that the operation needs to be blocked and collect the list of parameters that we could be loading for that package
            return (instance.GetAllUniqueParametersAffectedByManufacturingVariationPackages(), false);
        }

    }
}
#nullable disable
