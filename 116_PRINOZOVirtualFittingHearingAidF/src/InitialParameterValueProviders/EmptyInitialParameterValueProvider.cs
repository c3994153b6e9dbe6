namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System.Collections.Generic;
    using Common.ComponentFramework.Data;
    using Common.Parameters;

    /// <summary>An implementation of an initial parameter value provider that returns no parameters</summary>
    public class EmptyInitialParameterValueProvider : IInitialParameterValueProvider
    {
        #region Implementation of IInitialParameterValueProvider

        /// <summary>Gets a dictionary of modeled parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // A fresh instance each time, so callers may add to it; in a composite chain it
            // answers nothing and leaves every parameter to later providers.
            return new ModeledInstrumentValues();
        }

        /// <summary>Gets a dictionary of digital parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            return new DigitalInstrumentValues();
        }
        #endregion
    }
}
