namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using Common.Parameters;
    using VirtualFitting.ComponentFramework.Utils;

    /// <summary>An implementation of an initial parameter value provider that returns simulated Adaptive Music TK parameters</summary>
    public class AdaptiveMusicTKSimulatingInitialParameterValueProvider : IInitialParameterValueProvider
    {
        #region Private member variables

        /// <summary>
        /// The three AEC Music TK names are the keys of the pairing map; a requested parameter is
        /// only answered from a threshold kneepoint if its name matches one of these exactly.
        /// </summary>
        private const string AecMusicTK1ParameterName = "AECMusicTK1";
        private const string AecMusicTK2ParameterName = "AECMusicTK2";
        private const string AecMusicTK3ParameterName = "AECMusicTK3";

        /// <summary>
        /// Rebuilt on every call by GetGroupings and read afterwards by FillFromTrueItems, so the
        /// two must run in that order on one thread; concurrent calls on one instance can swap the
        /// map between them.
        /// </summary>
        private IReadOnlyDictionary<string, string> _tkParameterPairs;
        private readonly IInitialParameterValueProvider _tkSimulatingInitialParameterValueProvider;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="AdaptiveMusicTKSimulatingInitialParameterValueProvider" /> class.</summary>
        /// <param name="tkSimulatingInitialParameterValueProvider">The initial parameter value provider.</param>
        /// <exception cref="ArgumentNullException">Thrown by the validation - thrown by <code>ObjectExtensions.ThrowIfNull()</code></exception>
        public AdaptiveMusicTKSimulatingInitialParameterValueProvider(IInitialParameterValueProvider tkSimulatingInitialParameterValueProvider)
        {
            // The wrapped provider is asked only for parameters that are not AEC Music TK names,
            // so it never sees the three names above.
            _tkSimulatingInitialParameterValueProvider = tkSimulatingInitialParameterValueProvider.ThrowIfNull(nameof(tkSimulatingInitialParameterValueProvider));
        }

        /// <summary>Initializes a new instance of the <see cref="AdaptiveMusicTKSimulatingInitialParameterValueProvider" /> class that uses a threshold kneepoint generator for new parameter values.</summary>
        /// <param name="thresholdKneepointGenerator">The initial parameter value provider.</param>
        /// <exception cref="ArgumentNullException">Thrown by the validation - thrown by <code>ObjectExtensions.ThrowIfNull()</code></exception>
        public AdaptiveMusicTKSimulatingInitialParameterValueProvider(IThresholdKneepointGenerator thresholdKneepointGenerator)
            : this(new ThresholdKneepointSimulatingInitialParameterValueProvider(thresholdKneepointGenerator))
        {
        }

        #region Implementation of IInitialParameterValueProvider

        /// <summary>Gets a dictionary of modeled parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            var parameterGroupings       = GetGroupings(virtualHearingAid, parameterIdentifiers);
            // Only the non-TK parameters go to the wrapped provider, together with the threshold
            // kneepoint parameters that the requested TK parameters are answered from.
            var tkValues                 = _tkSimulatingInitialParameterValueProvider.GetInitialModeledInstrumentValues(virtualHearingAid, GetWrappedRequest(parameterGroupings), digitalParameterValuesQuantizer);

            // The result starts as a copy of the values the wrapped provider returned for the
            // parameters asked here, and the AEC Music TK entries are added on top.
            var modeledInstrumentValues = new ModeledInstrumentValues(tkValues.Where(v => parameterGroupings.FalseItems.Contains(v.Key)));
            FillFromTrueItems(parameterGroupings, tkValues, modeledInstrumentValues);

            return modeledInstrumentValues;
        }

        /// <summary>Gets a dictionary of digital parameters and initial values from the specified feature.</summary>
        /// <param name="virtualHearingAid">The virtual hearing aid instance</param>
        /// <param name="parameterIdentifiers">The parameter identifiers.</param>
        /// <param name="digitalParameterValuesQuantizer">The helper for rounding digital parameters to their "closest" valid values.</param>
        /// <returns>All initial parameter values obtained from the feature</returns>
        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            var parameterGroupings       = GetGroupings(virtualHearingAid, parameterIdentifiers);
            var tkValues                 = _tkSimulatingInitialParameterValueProvider.GetInitialDigitalInstrumentValues(virtualHearingAid, GetWrappedRequest(parameterGroupings), digitalParameterValuesQuantizer);

            var digitalInstrumentValues = new DigitalInstrumentValues(tkValues.Where(v => parameterGroupings.FalseItems.Contains(v.Key)));
            FillFromTrueItems(parameterGroupings, tkValues, digitalInstrumentValues);

            return digitalInstrumentValues;
        }
        #endregion

        private IEnumerable<ParameterIdentifier> GetWrappedRequest(BooleanGrouping<ParameterIdentifier> parameterGroupings)
        {
            return parameterGroupings.FalseItems
                                     .Concat(parameterGroupings.TrueItems.Select(p => ParameterIdentifier.Create(_tkParameterPairs[p.Name], p.Preset)))
                                     .Distinct()
                                     .ToList();
        }

        private void FillFromTrueItems(BooleanGrouping<ParameterIdentifier> parameterGroupings, InstrumentValues tkValues, InstrumentValues result)
        {
            foreach (var parameterIdentifier in parameterGroupings.TrueItems)
            {
                object tkValue;
                // Maps an AEC Music TK name to the kneepoint name for this firmware, keeping the
                // preset, so AECMusicTK2 in preset 3 reads kneepoint 2 in preset 3.
                var    tkParameterIdentifier = ParameterIdentifier.Create(_tkParameterPairs[parameterIdentifier.Name], parameterIdentifier.Preset);
                // A missing kneepoint value is treated as a configuration error rather than
                // leaving the TK parameter unset.
                if (!tkValues.TryGetValue(tkParameterIdentifier, out tkValue))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"An initial value for {parameterIdentifier} was requested but the equivalent threshold kneepoint parameter {tkParameterIdentifier} was not found"));
                }

                // Add may reject a duplicate key if the wrapped provider already returned a value
                // under the TK name itself.
                result.Add(parameterIdentifier, tkValue);
            }
        }

        private BooleanGrouping<ParameterIdentifier> GetGroupings(IVirtualHearingAid virtualHearingAid, IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            // Kneepoint parameter names depend on the firmware configuration version, so the map
            // is built per hearing aid rather than once.
            var provider     = new ThresholdKneepointParameterNameProvider(virtualHearingAid.FirmwareConfigurationVersion);
            _tkParameterPairs = new Dictionary<string, string> {
                                                                   [AecMusicTK1ParameterName] = provider.ThresholdKneepoint1ParameterName,
                                                                   [AecMusicTK2ParameterName] = provider.ThresholdKneepoint2ParameterName,
                                                                   [AecMusicTK3ParameterName] = provider.ThresholdKneepoint3ParameterName
                                                               };

            // Splits the request into TK names (true) and everything else (false); matching is by
            // name only, across all presets.
            return parameterIdentifiers.GroupByBool(parameterIdentifier => _tkParameterPairs.Keys.Contains(parameterIdentifier.Name));
        }
    }
}
