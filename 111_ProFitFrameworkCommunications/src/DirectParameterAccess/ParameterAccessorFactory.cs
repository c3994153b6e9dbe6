/*
 * Builds an IParameterAccessor from one batched read of instrument values. The isLegacyProduct
 * flag selects both the identifier list and the accessor type: legacy products get
 * SSIParameterAccessor, all others PiccoloParameterAccessor. Each list keeps only the device's
 * available simple parameter names that appear in that accessor's static
 * PreVirtualHearingAidParameters, so identifiers the device does not offer are never requested.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Parameters;
using static PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier;

namespace ProFit.Framework.Communications.DirectParameterAccess
{
    public static class ParameterAccessorFactory
    {
        public static async Task<IParameterAccessor> CreateDirectParameterAccessorAsync(IDigitalParameterAccess digitalParameterAccess, bool isLegacyProduct)
        {
            // The same flag is tested again when constructing the result, so the identifiers read
            // always match the accessor that interprets them.
            var parameterIdentifiersToRead = isLegacyProduct 
                ? GetSSIParameterIdentifiers(digitalParameterAccess)
                : GetPiccoloParameterIdentifiers(digitalParameterAccess);
            
            // All selected identifiers are fetched in one call, and the accessor is built only
            // after it completes.
            var mdaInstrumentValues = await digitalParameterAccess.ReadValuesAsync(parameterIdentifiersToRead).ConfigureAwait(false);

            return isLegacyProduct
                ? new SSIParameterAccessor(mdaInstrumentValues)
                : new PiccoloParameterAccessor(mdaInstrumentValues);

        }

        /// <summary>
        /// Where is deferred, so the filter runs when the sequence is enumerated and keeps the
        /// order of AvailableSimpleParameterNames.
        /// </summary>
        private static IEnumerable<ParameterIdentifier> GetPiccoloParameterIdentifiers(IDigitalParameterAccess digitalParameterAccess) =>
            digitalParameterAccess.AvailableSimpleParameterNames.Where(parameterIdentifier => PiccoloParameterAccessor.PreVirtualHearingAidParameters.Contains(parameterIdentifier));
        private static IEnumerable<ParameterIdentifier> GetSSIParameterIdentifiers(IDigitalParameterAccess digitalParameterAccess) =>
            digitalParameterAccess.AvailableSimpleParameterNames.Where(parameterIdentifier => SSIParameterAccessor.PreVirtualHearingAidParameters.Contains(parameterIdentifier));
    }
}
