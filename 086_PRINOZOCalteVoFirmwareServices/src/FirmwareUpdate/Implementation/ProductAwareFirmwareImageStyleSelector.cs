using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap;
using JetBrains.Annotations;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// An implementation of <see cref="IFirmwareImageStyleSelector"/> that uses the product definitions to determine the correct style of the firmware image
    /// </summary>
    public class ProductAwareFirmwareImageStyleSelector : IFirmwareImageStyleSelector
    {
        /// <summary>
        /// Style to product circuit code mapping
        /// </summary>
        private readonly IFwiStyleToProductCircuitCodeMap _fwiStyleToProductCircuitCodeMap;

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Constructs an instance of <see cref="ProductAwareFirmwareImageStyleSelector"/>
        /// </summary>
        /// <param name="fwiStyleToProductCircuitCodeMap">Loaded product codes to style mapping</param>
        /// <param name="logger">instance of iCategorizedLogger.</param>
        /// <exception cref="ArgumentNullException">if the logger of provided parameters are null</exception>
        public ProductAwareFirmwareImageStyleSelector(
            IFwiStyleToProductCircuitCodeMap fwiStyleToProductCircuitCodeMap,

            ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));

            _fwiStyleToProductCircuitCodeMap = fwiStyleToProductCircuitCodeMap.ThrowIfNull(
                nameof(fwiStyleToProductCircuitCodeMap));
        }

        /// <summary>
        /// Gets the appropriate firmware image style based on the product on the device and the conditions defined.
        /// </summary>
        /// <param name="productCircuitCode">Product circuit code of the hearing aid</param>
        /// <param name="definedConditions">List of conditions defined in the firmware.</param>
        /// <returns>string that indicates the style of the hearing aid</returns>
        public string GetFirmwareImageStyle(string productCircuitCode, IReadOnlyList<ConditionDefinition> definedConditions)
        {
            // A null, empty or whitespace circuit code throws before any lookup.
            productCircuitCode.ThrowIfNullOrWhiteSpace(nameof(productCircuitCode));

            _logger.Debug(FormattableString.Invariant($"Product circuit code on the device is {productCircuitCode}"));

            // Only conditions with the exact, case-sensitive ID "style" are considered as
            // candidate styles.
            var definedStyles =
                definedConditions.Where(d => d.Id == "style");
            if (definedStyles.Count() <= 0)
            {
                throw new InvalidOperationException("No hearing aid styles found in defined conditions.");
            }

            // Circuit codes match ignoring case, and one code may map to several styles here.
            var options = _fwiStyleToProductCircuitCodeMap.FwiStyles
                .Where(s => s.ProductCircuitCodes.Any(c => c.Id.Equals(productCircuitCode, StringComparison.OrdinalIgnoreCase)))
                .Select(s => s.Id);

            if (options.Count() <= 0)
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant(
                        $"No matching styles found for {productCircuitCode} from circuit code map."));
            }

            // Keeps the mapped styles that the firmware also defines, compared ignoring case.
            var matches = options.Where(p => definedStyles.Any(s => s.Values.Any(v => v.Id.Equals(p, StringComparison.OrdinalIgnoreCase)))).ToArray();

            // Exactly one style must survive; zero or several matches are treated as configuration
            // errors.
            if (matches.Length != 1)
            {
                if (matches.Length < 1)
                {
                    throw new InvalidOperationException("No style matches found! Please verify that FwiStyleToCircuitCodeMap.xml exists and is up to date.");
                }
                throw new InvalidOperationException(
                    FormattableString.Invariant(
                        $"{matches.Length} style matches found! The multiple matches are {String.Join(",", matches)}."));
            }

            return matches[0];
        }
    }
}
