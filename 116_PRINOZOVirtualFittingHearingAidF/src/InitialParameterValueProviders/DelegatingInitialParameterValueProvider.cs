namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System;
    using System.Collections.Generic;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using Common.Parameters;

    /// <summary>An implementation of an initial parameter value provider that delegates to a specified delegate</summary>
    public class DelegatingInitialParameterValueProvider : IInitialParameterValueProvider
    {
        /// <summary>
        /// The delegate gets no quantizer, so any rounding to valid digital values is up to the
        /// delegate.
        /// </summary>
        private readonly Func<IVirtualHearingAid, IEnumerable<ParameterIdentifier>, ModeledInstrumentValues> _getInitialParameterValuesFunc;
        
        /// <summary>Initializes a new instance of the <see cref="DelegatingInitialParameterValueProvider" /> class.</summary>
        /// <param name="getInitialParameterValuesFunc">The delegate function for obtaining initial parameter values.</param>
        /// <exception cref="ArgumentNullException">Thrown by the validation - thrown by <code>ObjectExtensions.ThrowIfNull()</code></exception>
        public DelegatingInitialParameterValueProvider(Func<IVirtualHearingAid, IEnumerable<ParameterIdentifier>, ModeledInstrumentValues> getInitialParameterValuesFunc)
        {
            _getInitialParameterValuesFunc = getInitialParameterValuesFunc.ThrowIfNull(nameof(getInitialParameterValuesFunc));
        }
        #region Implementation of IInitialParameterValueProvider

        /// <summary>Gets a dictionary of modeled parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // Whatever the delegate returns is passed through unchanged, including values for
            // parameters that were not requested.
            return _getInitialParameterValuesFunc.Invoke(virtualHearingAid, parameterIdentifiers);
        }

        /// <summary>Digital initial parameter values are not supported by this provider.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>Never returns.</returns>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // Because this throws, a composite containing this provider cannot serve digital
            // requests.
            throw new NotSupportedException("Digital initial parameter values are not supported by this provider.");
        }
        #endregion
    }
}
