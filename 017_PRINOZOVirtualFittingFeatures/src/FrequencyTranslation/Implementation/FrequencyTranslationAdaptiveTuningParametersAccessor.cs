/*
 * Holds, for each adaptive tuning environment, read-write value providers for five tuning
 * parameters together with the value each parameter had in the supplied defaults, and writes
 * either a caller's value or that default. At construction the tuning version selects one of two
 * fixed environment lists (five entries for V1, eleven for V2), and for each environment the
 * identifier provider builds five identifiers from AdaptiveTuning.AsString(environment, true), the
 * factory creates providers for them and the defaults are looked up by the same identifiers. The
 * Set methods and DoesEnvironmentUseDnnSpeechEnhancement then index this table by environment, so
 * an environment outside the chosen version's list makes them throw KeyNotFoundException.
 * LoopThroughAdaptiveTuningEnvironments visits exactly the environments that were built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
    public class FrequencyTranslationAdaptiveTuningParametersAccessor : IFrequencyTranslationAdaptiveTuningParametersAccessor
    {
        /// <summary>
        /// Static and shared by every instance; with V1, all five entries become keys of the
        /// environment table.
        /// </summary>
        private static readonly List<AdaptiveTuningEnvironment> _v1SupportedAdaptiveTuningEnvironments =
            new List<AdaptiveTuningEnvironment>(5)
            {
                AdaptiveTuningEnvironment.MasterAll,
                AdaptiveTuningEnvironment.MasterSpeechInNoise,
                AdaptiveTuningEnvironment.MasterNoise,
                AdaptiveTuningEnvironment.SlaveAll,
                AdaptiveTuningEnvironment.SlaveNoise
            };

        /// <summary>
        /// Static and shared by every instance; with V2, all eleven entries become keys, so
        /// construction creates 11 × 5 = 55 providers.
        /// </summary>
        private static readonly List<AdaptiveTuningEnvironment> _v2SupportedAdaptiveTuningEnvironments =
            new List<AdaptiveTuningEnvironment>(11)
            {
                AdaptiveTuningEnvironment.MasterAll_v2,
                AdaptiveTuningEnvironment.Comfort_y_y_y_y,
                AdaptiveTuningEnvironment.Comfort_y_y_y_n,
                AdaptiveTuningEnvironment.Comfort_y_y_n_y,
                AdaptiveTuningEnvironment.Comfort_y_y_n_n,
                AdaptiveTuningEnvironment.Comfort_y_n_y_y,
                AdaptiveTuningEnvironment.Comfort_y_n_y_n,
                AdaptiveTuningEnvironment.Comfort_y_n_n_y,
                AdaptiveTuningEnvironment.Comfort_y_n_n_n,
                AdaptiveTuningEnvironment.Comfort_all_all_n_y,
                AdaptiveTuningEnvironment.Comfort_all_all_n_n
            };

        /// <summary>
        /// Bundles one environment's five providers with their defaults; all properties are fixed
        /// in the constructor and never replaced afterwards.
        /// </summary>
        private class SingleAdaptiveTuningEnvironment
        {
            public IParameterValueProvider<bool> AdaptiveTuningNoiseReductionModeUpdateEnablePvp { get; }

            public bool NoiseReductionModeUpdateEnableDefaultValue { get; }

            public IParameterValueProvider<string> AdaptiveTuningMnrBnrNoiseReductionStrengthSettingPvp { get; }

            public string MnrBnrNoiseReductionStrengthSettingDefaultValue { get; }

            public IParameterValueProvider<bool> AdaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnablePvp { get; }

            public bool DnnSpeechEnhancementStrengthSettingUpdateEnableDefaultValue { get; }

            public IParameterValueProvider<string> AdaptiveTuningDnnSpeechEnhancementStrengthSettingPvp { get; }

            public string DnnSpeechEnhancementStrengthSettingDefaultValue { get; }

            public IParameterValueProvider<bool> AdaptiveTuningFrequencyTranslationUpdateEnablePvp { get; }

            public bool FrequencyTranslationUpdateEnableDefaultValue { get; }

            public SingleAdaptiveTuningEnvironment(
                AdaptiveTuningEnvironment environment,
                IParameterValueProviderFactory parameterValueProviderFactory,
                IFrequencyTranslationAdaptiveTuningParameterIdentifierProvider parameterIdentifierProvider,
                IDictionary<ParameterIdentifier, object> defaultParameterValues)
            {
                // This context string is what every getter of the identifier provider substitutes
                // into its template, so all five identifiers of one environment share it.
                var adaptiveTuningContext = AdaptiveTuning.AsString(environment, true);

                var updateEnablePi = parameterIdentifierProvider.GetAdaptiveTuningNoiseReductionModeUpdateEnableParameterIdentifier(adaptiveTuningContext);
                AdaptiveTuningNoiseReductionModeUpdateEnablePvp = parameterValueProviderFactory.CreateParameterValueProvider<bool>(updateEnablePi, ParameterPermission.ReadWrite);
                // A missing key yields false; a present value is unboxed to bool, so a stored
                // non-bool value throws InvalidCastException and a stored null throws
                // NullReferenceException during construction.
                NoiseReductionModeUpdateEnableDefaultValue = defaultParameterValues.TryGetValue(updateEnablePi, out object nrmUpdateEnable) && (bool)nrmUpdateEnable;

                var mnrBnrStrengthPi = parameterIdentifierProvider.GetAdaptiveTuningMnrBnrNoiseReductionStrengthSettingParameterIdentifier(adaptiveTuningContext);
                AdaptiveTuningMnrBnrNoiseReductionStrengthSettingPvp = parameterValueProviderFactory.CreateParameterValueProvider<string>(mnrBnrStrengthPi, ParameterPermission.ReadWrite);
                // A missing key yields an empty string; a present value is cast to string, so a
                // stored null stays null and a stored non-string value throws
                // InvalidCastException.
                MnrBnrNoiseReductionStrengthSettingDefaultValue = defaultParameterValues.TryGetValue(mnrBnrStrengthPi, out object mnrBnr) ? (string)mnrBnr : string.Empty;

                var dnnEnhUpdateEnablePi = parameterIdentifierProvider.GetAdaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnableParameterIdentifier(adaptiveTuningContext);
                AdaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnablePvp = parameterValueProviderFactory.CreateParameterValueProvider<bool>(dnnEnhUpdateEnablePi, ParameterPermission.ReadWrite);
                // Same rule as the other flags: false when missing, otherwise the stored value
                // unboxed to bool.
                DnnSpeechEnhancementStrengthSettingUpdateEnableDefaultValue = defaultParameterValues.TryGetValue(dnnEnhUpdateEnablePi, out object dnnEnhUpdateEnable) && (bool)dnnEnhUpdateEnable;

                var dnnEnhStrengthPi = parameterIdentifierProvider.GetAdaptiveTuningDnnSpeechEnhancementStrengthSettingParameterIdentifier(adaptiveTuningContext);
                AdaptiveTuningDnnSpeechEnhancementStrengthSettingPvp = parameterValueProviderFactory.CreateParameterValueProvider<string>(dnnEnhStrengthPi, ParameterPermission.ReadWrite);
                // This default also decides DoesEnvironmentUseDnnSpeechEnhancement; a missing
                // entry gives an empty string, which differs from the off marker and so counts as
                // using DNN enhancement.
                DnnSpeechEnhancementStrengthSettingDefaultValue = defaultParameterValues.TryGetValue(dnnEnhStrengthPi, out object dnnEnhStrength)
                    ? (string)dnnEnhStrength
                    : string.Empty;

                var frequencyTranslationUpdateEnablePi = parameterIdentifierProvider.GetAdaptiveTuningFrequencyTranslationUpdateEnableParameterIdentifier(adaptiveTuningContext);
                AdaptiveTuningFrequencyTranslationUpdateEnablePvp = parameterValueProviderFactory.CreateParameterValueProvider<bool>(frequencyTranslationUpdateEnablePi, ParameterPermission.ReadWrite);
                // The frequency translation flag follows the same default rule as the other flags.
                FrequencyTranslationUpdateEnableDefaultValue = defaultParameterValues.TryGetValue(frequencyTranslationUpdateEnablePi, out object frequencyTranslationUpdateEnable) && (bool)frequencyTranslationUpdateEnable;
            }
        }

        /// <summary>
        /// Compared only with each environment's default DNN strength, never with the value
        /// currently held by the provider.
        /// </summary>
        private const string DnnSpeechEnhancementStrengthOff = "DnnSpeechEnhancementStrengthOff";

        private readonly IFrequencyTranslationAdaptiveTuningParameterIdentifierProvider _adaptiveTuningParameterIdentifierProvider;

        /// <summary>
        /// Keys are exactly the entries of the list for the version given at construction.
        /// </summary>
        private readonly IReadOnlyDictionary<AdaptiveTuningEnvironment, SingleAdaptiveTuningEnvironment> _adaptiveTuningEnvironments;

        /// <summary>
        /// All providers are created eagerly here, five per environment: 25 for V1 and 55 for V2.
        /// </summary>
        public FrequencyTranslationAdaptiveTuningParametersAccessor(
            IParameterValueProviderFactory parameterValueProviderFactory,
            IFrequencyTranslationAdaptiveTuningParameterIdentifierProvider adaptiveTuningParameterIdentifierProvider,
            AdaptiveTuningVersion adaptiveTuningVersion,
            IDictionary<ParameterIdentifier, object> defaultParameters)
        {
            // These checks run before the table is built, because the nested constructor
            // dereferences the factory and the defaults for every environment.
            defaultParameters.ThrowIfNull(nameof(defaultParameters));
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            _adaptiveTuningParameterIdentifierProvider = adaptiveTuningParameterIdentifierProvider.ThrowIfNull(nameof(adaptiveTuningParameterIdentifierProvider));

            // A version other than V1 or V2 throws from inside this call, so no instance is
            // created for it.
            _adaptiveTuningEnvironments = FrequencyTranslationAdaptiveTuningParametersAccessor.GetAdaptiveTuningEnvironments(
                adaptiveTuningVersion,
                defaultParameters,
                parameterValueProviderFactory,
                _adaptiveTuningParameterIdentifierProvider);
        }

        /// <inheritdoc />
        public void SetNoiseReductionModeUpdateEnable(AdaptiveTuningEnvironment environment, bool? updateEnable = null)
        {
            // A null argument restores the default captured at construction. For example, passing
            // null for an environment whose flag was missing from the defaults writes false.
            var toSet = updateEnable ?? _adaptiveTuningEnvironments[environment].NoiseReductionModeUpdateEnableDefaultValue;
            _adaptiveTuningEnvironments[environment].AdaptiveTuningNoiseReductionModeUpdateEnablePvp.ParameterValue = toSet;
        }

        /// <inheritdoc />
        public void SetMnrBnrNoiseReductionStrengthSetting(AdaptiveTuningEnvironment environment, string strengthSetting = null)
        {
            // Only null selects the default; an empty string passed by the caller is written as
            // is.
            var toSet = strengthSetting ?? _adaptiveTuningEnvironments[environment].MnrBnrNoiseReductionStrengthSettingDefaultValue;
            _adaptiveTuningEnvironments[environment].AdaptiveTuningMnrBnrNoiseReductionStrengthSettingPvp.ParameterValue = toSet;
        }

        /// <inheritdoc />
        public void SetDnnSpeechEnhancementStrengthSettingUpdateEnable(AdaptiveTuningEnvironment environment, bool? updateEnable = null)
        {
            // Same rule as the other flags: an explicit value is written, null writes the
            // construction-time default.
            var toSet = updateEnable ?? _adaptiveTuningEnvironments[environment].DnnSpeechEnhancementStrengthSettingUpdateEnableDefaultValue;
            _adaptiveTuningEnvironments[environment].AdaptiveTuningDnnSpeechEnhancementStrengthSettingUpdateEnablePvp.ParameterValue = toSet;
        }

        /// <inheritdoc />
        public void SetDnnSpeechEnhancementStrengthSetting(AdaptiveTuningEnvironment environment, string strengthSetting = null)
        {
            // Writing here does not change what DoesEnvironmentUseDnnSpeechEnhancement reports,
            // since that method reads the default, not the provider.
            var toSet = strengthSetting ?? _adaptiveTuningEnvironments[environment].DnnSpeechEnhancementStrengthSettingDefaultValue;
            _adaptiveTuningEnvironments[environment].AdaptiveTuningDnnSpeechEnhancementStrengthSettingPvp.ParameterValue = toSet;
        }

        /// <inheritdoc />
        public void SetFrequencyTranslationUpdateEnable(AdaptiveTuningEnvironment environment, bool? updateEnable = null)
        {
            // Same rule as the other flags: an explicit value is written, null writes the
            // construction-time default.
            var toSet = updateEnable ?? _adaptiveTuningEnvironments[environment].FrequencyTranslationUpdateEnableDefaultValue;
            _adaptiveTuningEnvironments[environment].AdaptiveTuningFrequencyTranslationUpdateEnablePvp.ParameterValue = toSet;
        }

        /// <inheritdoc />
        public bool DoesEnvironmentUseDnnSpeechEnhancement(AdaptiveTuningEnvironment environment)
        {
            // The result depends only on the default string. An environment whose default equals
            // the off marker gives false, while any other default, including the empty string used
            // for a missing entry, gives true.
            return _adaptiveTuningEnvironments[environment].DnnSpeechEnhancementStrengthSettingDefaultValue != DnnSpeechEnhancementStrengthOff;
        }

        /// <inheritdoc />
        public void LoopThroughAdaptiveTuningEnvironments(Action<AdaptiveTuningEnvironment> toDo)
        {
            toDo.ThrowIfNull(nameof(toDo));
            foreach (var adaptiveTuningEnv in _adaptiveTuningEnvironments.Keys)
            {
                toDo(adaptiveTuningEnv);
            }
        }

        private static IReadOnlyDictionary<AdaptiveTuningEnvironment, SingleAdaptiveTuningEnvironment> GetAdaptiveTuningEnvironments(
            AdaptiveTuningVersion adaptiveTuningVersion,
            IDictionary<ParameterIdentifier, object> defaultParameters,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IFrequencyTranslationAdaptiveTuningParameterIdentifierProvider parameterIdentifierProvider)
        {
            var supportedAdaptiveTuningEnvironments = GetSupportedAdaptiveTuningEnvironments(adaptiveTuningVersion);

            // ToDictionary throws on duplicate keys; neither static list contains duplicates, so
            // each environment maps to exactly one bundle.
            return supportedAdaptiveTuningEnvironments.ToDictionary(
                env => env,
                env => new SingleAdaptiveTuningEnvironment(env, parameterValueProviderFactory, parameterIdentifierProvider, defaultParameters));
        }

        /// <summary>
        /// Returns the shared static list itself; it is only enumerated by ToDictionary and never
        /// modified.
        /// </summary>
        private static List<AdaptiveTuningEnvironment> GetSupportedAdaptiveTuningEnvironments(AdaptiveTuningVersion adaptiveTuningVersion)
        {
            switch (adaptiveTuningVersion)
            {
                case AdaptiveTuningVersion.V1:
                    return _v1SupportedAdaptiveTuningEnvironments;

                case AdaptiveTuningVersion.V2:
                    return _v2SupportedAdaptiveTuningEnvironments;
            }

            // Reached for any version value other than V1 and V2, for example an integer cast to
            // the enum.
            throw new ArgumentOutOfRangeException(
                nameof(adaptiveTuningVersion),
                $"Cannot get adaptive tuning environments using the provided adaptiveTuningVersion argument of {adaptiveTuningVersion}.");
        }
    }
}
