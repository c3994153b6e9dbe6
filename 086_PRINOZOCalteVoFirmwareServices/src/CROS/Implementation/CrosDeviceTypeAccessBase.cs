/*
 * Builds the default parameter sets that set up an instrument as a hearing aid only, a CROS
 * receiver or a CROS transmitter; derived classes do the device-type switch and the hardware
 * check. The constructor picks one of two identifier providers. After dependency resolution, a
 * flag records whether the parameter access contains the "ToneFrequency" identifier, and that flag
 * then chooses indicator identifiers throughout. Each builder fills per-preset entries from the
 * given indices, adds global entries, then appends indicator and user-control sets, the last
 * coming from abstract members.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.CalteVo.FirmwareServices.CROS.Implementation
{
    /// <summary>
    /// Derived classes supply the device-type get and set operations and the user-control defaults.
    /// This base supplies the shared default-value builders, which all rely on
    /// _digitalParameterAccess and _isPostNapa being ready.
    /// </summary>
    public abstract class CrosDeviceTypeAccessBase : ICrosDeviceTypeAccess, IDependencyResolutionListener
    {
        /// <summary>
        /// The constructor does not assign it, and it is marked for dependency injection. Builders
        /// and OnDependenciesResolved fail with a null reference if they run while it is still
        /// unset.
        /// </summary>
        [NeedsDependency]
        protected readonly IDigitalParameterAccess _digitalParameterAccess;

        /// <summary>
        /// Chosen once in the constructor and never reassigned. Every identifier that is not a
        /// literal string comes from here, so the Piccolo or Ssi choice decides which names the
        /// builders emit.
        /// </summary>
        protected readonly ICrosDeviceTypeAccessParameterIdentifiersProvider _parameterIdentifiersProvider;

        /// <summary>
        /// Written to the balance control position of every preset index passed in, in all three
        /// default sets.
        /// </summary>
        private const int DefaultBalanceControlPosition = 5;

        /// <summary>
        /// False until OnDependenciesResolved runs. It picks between two identifier families for
        /// indicator parameters, so builders called earlier produce the other family.
        /// </summary>
        private bool _isPostNapa;

        public abstract CrosDeviceType GetCrosDeviceType();

        [Obsolete("Use TrySetCrosDeviceTypeAsync instead to avoid GetNFMIStatus call to aid.")]
        public abstract Task SetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType);

        /// <summary>
        /// Reports whether the switch succeeded, where the obsolete method above returns nothing.
        /// </summary>
        public abstract Task<bool> TrySetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType);

        public abstract Task<bool> HasHardwareSupportAsync();

        /// <summary>
        /// The cast gives the conditional expression a common interface type, since the two
        /// singletons belong to different classes.
        /// </summary>
        protected CrosDeviceTypeAccessBase(bool isPiccolo)
        {
            _parameterIdentifiersProvider = isPiccolo
                ? (ICrosDeviceTypeAccessParameterIdentifiersProvider)PiccoloCrosDeviceTypeAccessParameterIdentifiersProvider.Common
                : SsiCrosDeviceTypeAccessParameterIdentifiersProvider.Common;
        }

        /// <summary>
        /// A derived override that does not call this base method leaves _isPostNapa false.
        /// </summary>
        public virtual void OnDependenciesResolved()
        {
            _isPostNapa = _digitalParameterAccess.Contains((ParameterIdentifier)"ToneFrequency");
        }

        /// <summary>
        /// Only the global balance flag and the appended indicator set are checked against the
        /// parameter access. The balance positions, output enable and table are written without a
        /// Contains check.
        /// </summary>
        protected virtual DigitalInstrumentValues GetDefaultHearingAidOnlyValues(IReadOnlyList<int> availablePresetIndices)
        {
            var defaults = new DigitalInstrumentValues();

            foreach (var index in availablePresetIndices)
            {
                defaults[_parameterIdentifiersProvider.BalanceControlPositionParameterIdentifier(index)] = DefaultBalanceControlPosition;
            }

            defaults[_parameterIdentifiersProvider.WiCrosTransmitterOutputEnable] = true;
            TrySet((ParameterIdentifier)"BalanceControl_GlobalBalanceEnable", false, defaults);
            // Twelve values from 5 down to -6, the reverse order of the table used for the
            // receiver and transmitter.
            defaults[_parameterIdentifiersProvider.BalanceControlTableParameterIdentifier] = new List<int> { 5, 4, 3, 2, 1, 0, -1, -2, -3, -4, -5, -6 };

            // Holds the six provider indicator enables, plus two more when _isPostNapa is true,
            // all false and already filtered.
            defaults.AddRange(GetDefaultHearingAidOnlyIndicatorValues());
            defaults.AddRange(GetDefaultHearingAidOnlyUserControlValues());

            return defaults;
        }

        protected abstract DigitalInstrumentValues GetDefaultHearingAidOnlyUserControlValues();

        /// <summary>
        /// Turns off the balance and streaming indicators for the hearing-aid-only case. It
        /// collects them into a Dictionary first so the set can be filtered in one pass.
        /// </summary>
        private DigitalInstrumentValues GetDefaultHearingAidOnlyIndicatorValues()
        {
            Dictionary<ParameterIdentifier, object> desiredValuesDictionary = new Dictionary<ParameterIdentifier, object>();
            // Each provider call receives _isPostNapa, so the identifier it returns changes with
            // the detected family.
            desiredValuesDictionary[_parameterIdentifiersProvider.BalanceDefaultIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.BalanceMaxIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.BalanceMinIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.BalanceStepIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.WiCrosStopStreamingIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.WiCrosStartStreamingIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            // These two extra identifiers are added only when _isPostNapa is true.
            if (_isPostNapa)
            {
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceInterAboveDef:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceInterBelowDef:IndicatorEnable"] = false;
            }
            // Identifiers the parameter access lacks are dropped, so an unsupported indicator
            // yields no entry rather than an error.
            return GetValidDigitalInstrumentValues(desiredValuesDictionary);
        }

        /// <summary>
        /// Shares the preset positions and output enable with the hearing-aid-only set. It differs
        /// by turning global balance on, using an ascending table, pausing auto acclimatization,
        /// and turning both streaming indicators on instead of off.
        /// </summary>
        protected virtual DigitalInstrumentValues GetDefaultCrosReceiverValues(IReadOnlyList<int> availablePresetIndices)
        {
            var defaults = new DigitalInstrumentValues();

            foreach (var index in availablePresetIndices)
            {
                defaults[_parameterIdentifiersProvider.BalanceControlPositionParameterIdentifier(index)] = DefaultBalanceControlPosition;
            }

            defaults[_parameterIdentifiersProvider.WiCrosTransmitterOutputEnable] = true;
            // Goes through TrySet, so the flag is written only when the parameter access contains
            // this identifier.
            TrySet((ParameterIdentifier)"BalanceControl_GlobalBalanceEnable", true, defaults);
            // Twelve values from -5 up to 6, identical to the transmitter table.
            defaults[_parameterIdentifiersProvider.BalanceControlTableParameterIdentifier] = new List<int> { -5, -4, -3, -2, -1, 0, 1, 2, 3, 4, 5, 6 };
            defaults[_parameterIdentifiersProvider.AutoAcclimatizationPauseParameterIdentifier] = true;

            // The two identifiers are tried independently. Each one the parameter access lacks is
            // skipped, and the other can still be written.
            TrySet((ParameterIdentifier)"DTMFRemoteProgrammingEnable", false, defaults);
            TrySet((ParameterIdentifier)"DtmfEnableFlag", false, defaults);
            // Written straight in without a Contains check, unlike the hearing-aid-only path,
            // which filters these same two indicators.
            defaults[_parameterIdentifiersProvider.WiCrosStartStreamingIndicatorEnableParameterIdentifier(_isPostNapa)] = true;
            defaults[_parameterIdentifiersProvider.WiCrosStopStreamingIndicatorEnableParameterIdentifier(_isPostNapa)] = true;

            // Same abstract source of user-control values as the transmitter defaults.
            defaults.AddRange(GetUserControlValuesForCrosDevice());

            return defaults;
        }

        /// <summary>
        /// Silences the memory-change cues and the power-on indicator through the provider. It then
        /// adds a fixed list of literal indicator names chosen by _isPostNapa, all set to false.
        /// </summary>
        private DigitalInstrumentValues GetDefaultCrosTransmitterIndicatorValues()
        {
            var desiredValuesDictionary = new Dictionary<ParameterIdentifier, object>();
            desiredValuesDictionary[_parameterIdentifiersProvider.MemoryChangeTo1PreCueEnableParameterIdentifier] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.MemoryChangeTo2PreCueEnableParameterIdentifier] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.MemoryChangeTo3PreCueEnableParameterIdentifier] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.MemoryChangeTo4PreCueEnableParameterIdentifier] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.PowerOnIndicatorEnableParameterIdentifier(_isPostNapa)] = false;
            // Exactly one literal list is added: seventeen identifiers when _isPostNapa is true,
            // twelve otherwise.
            if (_isPostNapa)
            {
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_PhoneAlert:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_EnableNoiseControl:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_EnableAudioStream:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceDefault:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceMin:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceMax:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_VCDefault:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_VCMax:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_VCMin:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_StartXStrm:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_StopXStrm:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceIntermediate:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceInterAboveDef:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_BalanceInterBelowDef:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_VCIntermediate:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_VCInterAboveDef:IndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"EEPROM_Indicator_VCInterBelowDef:IndicatorEnable"] = false;
            }
            else
            {
                // If the provider returned this same identifier above, the Dictionary indexer
                // replaces the value instead of throwing on the duplicate key.
                desiredValuesDictionary[(ParameterIdentifier)"PhoneAlertIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"PowerOnIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"BalanceDefaultIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"BalanceMaxIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"BalanceMinIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"BalanceIntermediateIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"VCMaxIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"VCDefaultIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"VCIntermediateIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"VCMinIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"StartXStrmIndicatorEnable"] = false;
                desiredValuesDictionary[(ParameterIdentifier)"StopXStrmIndicatorEnable"] = false;
            }
            return GetValidDigitalInstrumentValues(desiredValuesDictionary);
        }

        protected abstract DigitalInstrumentValues GetUserControlValuesForCrosDevice();

        /// <summary>
        /// Every entry, including the per-preset ones, passes through
        /// GetValidDigitalInstrumentValues before the indicator and user-control sets are appended.
        /// For presets [0, 1], the loop adds 2 × 10 = 20 entries and the globals add 5 more. Only
        /// those the parameter access contains survive.
        /// </summary>
        protected virtual DigitalInstrumentValues GetDefaultCrosTransmitterValues(
            IReadOnlyList<int> availablePresetIndices)
        {
            var desiredValuesDictionary = new Dictionary<ParameterIdentifier, object>();
            foreach (var index in availablePresetIndices)
            {
                desiredValuesDictionary[_parameterIdentifiersProvider.BalanceControlPositionParameterIdentifier(index)] = DefaultBalanceControlPosition;
                desiredValuesDictionary[_parameterIdentifiersProvider.AutoAcclimatizationEnableParameterIdentifier(index)] = false;
                desiredValuesDictionary[_parameterIdentifiersProvider.FeedbackCancellerEnableParameterIdentifier(index)] = false;
                desiredValuesDictionary[_parameterIdentifiersProvider.TinnitusTherapyEnableParameterIdentifier(index)] = false;
                // Adaptation values run 10, 10, 9, 8, 7, 7 from the lowest-named band to the
                // highest.
                desiredValuesDictionary[_parameterIdentifiersProvider.FbcNlmsAdaptationBelow1250HzParameterIdentifier(index)] = 10;
                desiredValuesDictionary[_parameterIdentifiersProvider.FbcNlmsAdaptation1500HzParameterIdentifier(index)] = 10;
                desiredValuesDictionary[_parameterIdentifiersProvider.FbcNlmsAdaptation2000HzParameterIdentifier(index)] = 9;
                desiredValuesDictionary[_parameterIdentifiersProvider.FbcNlmsAdaptation2500HzParameterIdentifier(index)] = 8;
                desiredValuesDictionary[_parameterIdentifiersProvider.FbcNlmsAdaptation3000HzParameterIdentifier(index)] = 7;
                desiredValuesDictionary[_parameterIdentifiersProvider.FbcNlmsAdaptationAbove3250HzParameterIdentifier(index)] = 7;
            }

            // Output enable is false here, whereas both other default sets set it true.
            desiredValuesDictionary[_parameterIdentifiersProvider.WiCrosTransmitterOutputEnable] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.BalanceControlTableParameterIdentifier] = new List<int>() { -5, -4, -3, -2, -1, 0, 1, 2, 3, 4, 5, 6 };
            desiredValuesDictionary[_parameterIdentifiersProvider.FbcInitializationAttemptedParameterIdentifier] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.FbcInitializationCompletedParameterIdentifier] = false;
            desiredValuesDictionary[_parameterIdentifiersProvider.AutoAcclimatizationPauseParameterIdentifier] = true;

            // Filtering happens before the appended sets. The indicator set is filtered by its own
            // builder, and filtering of the user-control set is left to the derived class.
            var desiredValues = GetValidDigitalInstrumentValues(desiredValuesDictionary);
            desiredValues.AddRange(GetDefaultCrosTransmitterIndicatorValues());
            desiredValues.AddRange(GetUserControlValuesForCrosDevice());
            return desiredValues;
        }

        /// <summary>
        /// Keeps only the entries whose identifier the parameter access contains, with their values
        /// unchanged. An empty input gives an empty result, and a null one throws when enumerated.
        /// </summary>
        protected DigitalInstrumentValues GetValidDigitalInstrumentValues(IDictionary<ParameterIdentifier, object> desiredValuesDictionary)
        {
            DigitalInstrumentValues validDesiredValues = new DigitalInstrumentValues();

            foreach (KeyValuePair<ParameterIdentifier, object> keyValuePair in desiredValuesDictionary)
            {
                if (_digitalParameterAccess.Contains(keyValuePair.Key))
                {
                    // Uses Add rather than the indexer. The keys are unique because they come from
                    // one dictionary.
                    validDesiredValues.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return validDesiredValues;
        }

        /// <summary>
        /// Writes the value into the given collection only when the identifier is non-empty and
        /// known to the parameter access, and returns whether it wrote. The shown callers ignore
        /// the result.
        /// </summary>
        private bool TrySet(ParameterIdentifier parameterIdentifier, object newValue, DigitalInstrumentValues digitalInstrumentValues)
        {
            // The empty-identifier test runs first, so Contains is not called for that identifier.
            if (!parameterIdentifier.Equals((ParameterIdentifier)string.Empty) && _digitalParameterAccess.Contains(parameterIdentifier))
            {
                digitalInstrumentValues[parameterIdentifier] = newValue;
                return true;
            }

            return false;
        }
    }
}
