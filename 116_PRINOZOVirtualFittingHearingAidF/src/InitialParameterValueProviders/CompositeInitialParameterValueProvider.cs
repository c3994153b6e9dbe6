namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System;
    using System.Collections.Generic;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using Common.Parameters;

    /// <summary>An implementation of an initial parameter value provider that combines other providers</summary>
    public class CompositeInitialParameterValueProvider : IInitialParameterValueProvider
    {
        #region Private member variables

        /// <summary>
        /// Order matters: earlier providers win, because later ones are only asked for parameters
        /// still without a value. Null entries are allowed and skipped.
        /// </summary>
        private readonly IInitialParameterValueProvider[] _initialParameterValueProviders;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="CompositeInitialParameterValueProvider" /> class.</summary>
        /// <param name="initialParameterValueProviders">The initial parameter value provider.</param>
        /// <exception cref="ArgumentNullException">Thrown by the validation - thrown by <code>ObjectExtensions.ThrowIfNull()</code></exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if no initial parameter value providers are specified.</exception>
        public CompositeInitialParameterValueProvider(params IInitialParameterValueProvider[] initialParameterValueProviders)
        {
            _initialParameterValueProviders = initialParameterValueProviders.ThrowIfNull(nameof(initialParameterValueProviders));

            // An empty chain could never supply a value, so it is rejected at construction.
            if (initialParameterValueProviders.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialParameterValueProviders), $"{nameof(initialParameterValueProviders)} argument cannot have 0 items.");
            }
        }
        #region Implementation of IInitialParameterValueProvider

        /// <summary>Gets a dictionary of modeled parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            // A set removes duplicate identifiers and lets answered ones be removed cheaply; it is
            // handed to each provider as the remaining request.
            var  parameters = parameterIdentifiers.ToHashSet();
            var  result     = new ModeledInstrumentValues();
            foreach (var initialParameterValueProvider in _initialParameterValueProviders)
            {
                if (initialParameterValueProvider == null)
                {
                    continue;
                }

                var initialValues = initialParameterValueProvider.GetInitialModeledInstrumentValues(virtualHearingAid, parameters, digitalParameterValuesQuantizer);
                // Providers are expected to return only identifiers that are still unanswered; a
                // repeated key could collide in AddRange.
                result.AddRange(initialValues);
                parameters.ExceptWith(initialValues.Keys);

                // Stops early once every parameter has a value, so later providers are not run.
                // Parameters no provider knows are simply absent from the result.
                if (parameters.Count == 0)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>Gets a dictionary of digital parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            var parameters = parameterIdentifiers.ToHashSet();
            var result     = new DigitalInstrumentValues();
            foreach (var initialParameterValueProvider in _initialParameterValueProviders)
            {
                if (initialParameterValueProvider == null)
                {
                    continue;
                }

                var initialValues = initialParameterValueProvider.GetInitialDigitalInstrumentValues(virtualHearingAid, parameters, digitalParameterValuesQuantizer);
                result.AddRange(initialValues);
                parameters.ExceptWith(initialValues.Keys);

                if (parameters.Count == 0)
                {
                    return result;
                }
            }

            return result;
        }
        #endregion
    }
}
