using System;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    /// <summary>
    /// This class contains extension methods to interface <see cref="IDemoIndicator"/>
    /// </summary>
    public static class DemoIndicatorExtensions
    {
        /// <summary>
        /// Checks to see if the demo indicator is valid to be played based on the parameter availability provider
        /// </summary>
        /// <param name="indicator"><see cref="IDemoIndicator"/></param>
        /// <param name="parameterAvailabilityProvider"><see cref="IParameterAvailabilityProvider"/></param>
        /// <returns>
        /// true when indicator is valid to be played based on the parameter availability provider, otherwise false
        /// </returns>
        public static bool IsValidFor(this IDemoIndicator indicator, IParameterAvailabilityProvider parameterAvailabilityProvider)
        {
            // Both arguments are required; a null value throws instead of being read as not valid.
            if (indicator == null)
            {
                throw new ArgumentNullException(nameof(indicator));
            }

            if (parameterAvailabilityProvider == null)
            {
                throw new ArgumentNullException(nameof(parameterAvailabilityProvider));
            }

            // The indicator is valid only when the provider contains its associated parameters.
            return parameterAvailabilityProvider.Contains(indicator.AssociatedParameters);
        }
    }
}
