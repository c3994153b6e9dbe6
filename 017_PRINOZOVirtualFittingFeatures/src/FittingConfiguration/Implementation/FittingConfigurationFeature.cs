/*
 * Exposes one hearing aid's fitting configuration: adjustments for side, fitting formula, SCIF
 * enabled and patient BLE blocked, plus flags that are read and written through parameter value
 * providers. The constructor builds every adjustment and provider up front; when
 * onlyUseSideWirelessAndScifAdjustments is true, only side, wireless configuration and SCIF are
 * set up and the other providers stay null. After dependency resolution, a rule linking the
 * fitting formula to the audiogram is hooked to deserialization completion, and the first
 * completion also subscribes to audiogram and formula changes and writes the Fast Pair defaults.
 * Binaural resolution mirrors SCIF and BLE blocking onto the other side, and disconnecting removes
 * those links.
 */
namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.ComponentFramework;
    using Common.ComponentFramework.Data;
    using ComponentFramework.Data;
    using Common.Extensions.System;
    using Framework;
    using Framework.ParameterValueProviders;
    using Framework.PositionMaps;
    using Framework.Serialization;
    using Common.Logging;
    using Meco;
    using TeldeLia.Definition.ProductStructures;
    using Framework.Adjustments;
    using Binaural.Framework;
    using Environments;
    using Enums;
    using PatientInfo;

    public class FittingConfigurationFeature : IFittingConfigurationFeature, IFeature, IDependencyResolutionListener, IBinauralDependencyResolutionListener
    {
        /// <summary>
        /// Optional dependencies are filled in by the framework's resolution, so any of them may
        /// still be null when they are used.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;
        [NeedsDependency(Required = false)]
        private readonly IMecoFeature _mecoFeature;
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly IPatientInformationFeature _patientInfo;
        /// <summary>
        /// The same feature on the other hearing aid, injected through binaural resolution and used
        /// only to mirror SCIF and BLE blocking.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;
        /// <summary>
        /// Holds the handles returned by the binaural DependsOn calls, so that
        /// OnBinauralDisconnectReferences can dispose them and undo the links.
        /// </summary>
        private readonly IList<IDisposable> _binauralAdjustmentDependencies = new List<IDisposable>();

        private readonly IWirelessConfiguration _wirelessConfiguration;
        private readonly IParameterValueProvider<bool> _isDemoUnit;
        private readonly IParameterValueProvider<bool> _isScifAllowed;
        private readonly IParameterValueProvider<string> _serialNumber;
        private readonly IParameterValueProvider<List<byte>> _fastPairAntiSpoofingPrivateKey;
        private readonly IParameterValueProvider<int> _fastPairModelId;
        private readonly IParameterValueProvider<bool> _fastPairEnabled;
        private readonly IParameterValueProvider<bool> _inUserTestMode;
        private readonly IParameterValueProvider<bool> _isAidInTestMode;
        private readonly IParameterValueProvider<bool> _isResetSettingsInProgress;
        private readonly IParameterValueProvider<bool> _receiverChangeInProgress;
        private readonly IParameterValueProvider<bool> _checkForFittingFormulaConflict;
        private readonly IParameterValueProvider<bool> _firstTargetMatchAppliedToMemorySix;
        private readonly IParameterValueProvider<bool> _allowedToBeReadByAnyZenrovioInspire;
        private readonly IParameterValueProvider<bool> _isChangedByBestFitProParameterValueProvider;
        /// <summary>
        /// Piccolo devices read only index 0; other devices need at least three entries for the
        /// formatted UniqueDeviceId.
        /// </summary>
        private readonly IReadOnlyList<IParameterValueProvider<object>> _uniqueDeviceIdParameterValueProviders;
        private readonly IParameterValueProvider<int> _fittingProgress;
        /// <summary>
        /// This field and the ones up to _mdaParameterIdentifierProvider are assigned only in full
        /// mode, so in side-only mode they keep their defaults.
        /// </summary>
        private readonly bool _isPiccolo;
        private readonly Brand _brand;
        private readonly string _untranslatedZenrovioMarketingSeries;
        /// <summary>
        /// Holds the fittingConfigurationParameterProvider argument; lock code, fitting time,
        /// firmware update and acoustic prompt state are delegated to it directly.
        /// </summary>
        private readonly IFittingConfigurationParameterProvider _mdaParameterIdentifierProvider;
        /// <summary>
        /// Created in OnDependenciesResolved only when FittingFormula exists; each use applies it
        /// through ?. so it is skipped while it is null.
        /// </summary>
        private Rules.FittingFormulaEnabledDependsOnAudiogramRule _fittingFormulaDependsOnAudiogramRule;
        /// <summary>
        /// Makes the event subscriptions and Fast Pair setup run on the first deserialization only,
        /// so later loads do not add duplicate handlers.
        /// </summary>
        private bool _deserializedOnce;

        public FittingConfigurationFeature(
            IPositionMap<FittingFormulaName> positionMapForFittingFormula,
            IPositionMap<HearingAidSide> positionMapForHearingAidSide,
            IPositionMap<bool> positionMapForIsScifEnabled,
            IPositionMap<bool> positionMapForIsPatientBleBlocked,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IWirelessConfiguration wirelessConfiguration,
            IReadOnlyList<string> supportedMdaFlags,
            IFittingConfigurationParameterProvider fittingConfigurationParameterProvider,
            IParameterValueProvider<string> serialNumberParameterValueProvider,
            IReadOnlyList<IParameterValueProvider<object>> uniqueDeviceIdParameterValueProviders,
            IParameterValueProvider<List<byte>> fastPairAntiSpoofingPrivateKeyParameterProvider,
            IParameterValueProvider<int> fastPairModelIdParameterProvider,
            IParameterValueProvider<bool> fastPairEnabledParameterProvider,
            Brand fastPairBrand,
            string untranslatedZenrovioMarketingSeries,
            bool isPiccolo,
            bool onlyUseSideWirelessAndScifAdjustments,
            Logger logger)
        {
            // Side is created in every mode, so this factory must be present even when only the
            // side, wireless and SCIF adjustments are wanted.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            var categorizedLogger = logger.BindCategory("FittingConfigurationFeature");
            this.Side = adjustmentFactory.CreateAdjustment(
                positionMapForHearingAidSide,
                nameof(IFittingConfigurationFeature),
                nameof(HearingAidSide),
                categorizedLogger);

            this._wirelessConfiguration = wirelessConfiguration;
            // ReSharper disable once PossibleUnintendedReferenceComparison
            if (positionMapForIsScifEnabled != null)
            {
                // These providers are reused for the IsScifEnabled adjustment below. When the SCIF
                // map is null, ScifCompatibility keeps its default enum value and IsScifEnabled
                // stays null.
                var parameterValueProviders =
                    adjustmentFactory.CreateParameterValueProviderListFromPositionMap(
                        positionMapForIsScifEnabled);

                // If the SCIF map itself contains the "allowed" parameter, the enabled adjustment
                // alone fully covers SCIF. Otherwise the suite must brand the device and write
                // that flag separately.
                this.ScifCompatibility = positionMapForIsScifEnabled.ParameterIdentifiers.Contains(fittingConfigurationParameterProvider.IsScifAllowedParameter) ? ScifCompatibility.FullySupported : ScifCompatibility.RequiresBrandingFromSuite;

                this.IsScifEnabled = adjustmentFactory.CreateAdjustment(
                    parameterValueProviders,
                    positionMapForIsScifEnabled,
                    nameof(IFittingConfigurationFeature),
                    nameof(this.IsScifEnabled),
                    null,
                    categorizedLogger);

                // Only this case gets its own "allowed" provider; with full support the
                // IsScifAllowed getter reads the IsScifEnabled adjustment instead.
                if (this.ScifCompatibility == ScifCompatibility.RequiresBrandingFromSuite)
                {
                    this._isScifAllowed = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                            fittingConfigurationParameterProvider.IsScifAllowedParameter,
                            ParameterPermission.ReadWrite);
                }
            }

            if (!onlyUseSideWirelessAndScifAdjustments)
            {
                // These checks run only in full mode, because the side-only mode never uses the
                // fitting formula map or the provider factory.
                positionMapForFittingFormula.ThrowIfNull(nameof(positionMapForFittingFormula));
                positionMapForHearingAidSide.ThrowIfNull(nameof(positionMapForHearingAidSide));
                parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
                this._mdaParameterIdentifierProvider = fittingConfigurationParameterProvider.ThrowIfNull(nameof(fittingConfigurationParameterProvider));

                // The BLE-blocked adjustment is optional; without its map, IsPatientBleBlocked
                // stays null and neither the mutual exclusion nor the binaural mirror is set up.
                if (positionMapForIsPatientBleBlocked != null)
                {
                    this.IsPatientBleBlocked = adjustmentFactory.CreateAdjustment(
                        positionMapForIsPatientBleBlocked,
                        nameof(IFittingConfigurationFeature),
                        nameof(this.IsPatientBleBlocked),
                        categorizedLogger);
                }

                // The Fast Pair providers are only stored here; their values are written later, by
                // SetupFastPair, on the first deserialization.
                this._fastPairEnabled = fastPairEnabledParameterProvider;
                this._fastPairAntiSpoofingPrivateKey = fastPairAntiSpoofingPrivateKeyParameterProvider;
                this._fastPairModelId = fastPairModelIdParameterProvider;

                this.FittingFormula = adjustmentFactory.CreateAdjustment(
                    positionMapForFittingFormula,
                    nameof(IFittingConfigurationFeature),
                    nameof(this.FittingFormula),
                    categorizedLogger);

                // The demo-unit provider exists only when the parameter's name appears in
                // supportedMdaFlags, compared case-insensitively; otherwise IsDemoUnit reads null
                // and ignores writes.
                if (supportedMdaFlags.Contains(
                    fittingConfigurationParameterProvider.IsDemoUnitParameter.ToString(),
                    StringComparer.OrdinalIgnoreCase))
                {
                    this._isDemoUnit = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                        fittingConfigurationParameterProvider.IsDemoUnitParameter,
                        ParameterPermission.ReadWrite);                    
                }

                // The serial number provider is required in full mode, while the unique ID
                // providers below are stored without a check.
                this._serialNumber = serialNumberParameterValueProvider.ThrowIfNull(nameof(serialNumberParameterValueProvider));

                this._inUserTestMode = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.InUserTestModeParameter,
                    ParameterPermission.ReadWrite);

                this._isAidInTestMode = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.IsAidInTestModeParameter,
                    ParameterPermission.ReadWrite);

                this._isResetSettingsInProgress = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.IsResetToFactorySettingsInProgress,
                    ParameterPermission.ReadWrite);

                this._receiverChangeInProgress = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.ReceiverChangeInProgressParameter,
                    ParameterPermission.ReadWrite);

                this._checkForFittingFormulaConflict = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.CheckForFittingFormulaConflict,
                    ParameterPermission.ReadWrite);

                this._isChangedByBestFitProParameterValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.IsChangedByBestFitProParameter,
                    ParameterPermission.ReadWrite);

                // A parameter identifier with a null Context leaves this provider null, so
                // FirstTargetMatchAppliedToMemorySix reads null and ignores writes.
                if (fittingConfigurationParameterProvider.TargetMatchAppliedToStreamingMemoryParameter.Context != null)
                {
                    this._firstTargetMatchAppliedToMemorySix = parameterValueProviderFactory.CreateParameterValueProvider<bool>(fittingConfigurationParameterProvider.TargetMatchAppliedToStreamingMemoryParameter, ParameterPermission.ReadWrite);
                }

                this._allowedToBeReadByAnyZenrovioInspire = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    fittingConfigurationParameterProvider.AllowedToBeReadByAnyZenrovioInspireParameter,
                    ParameterPermission.ReadWrite);
                this._isPiccolo = isPiccolo;
                this._uniqueDeviceIdParameterValueProviders = uniqueDeviceIdParameterValueProviders;

                // Without a Context the fitting progress provider stays null, and the
                // FittingProgress property then reports NotStarted and drops writes.
                if (fittingConfigurationParameterProvider.FittingProgressParameter.Context != null)
                {
                    this._fittingProgress =
                        parameterValueProviderFactory.CreateParameterValueProvider<int>(
                            fittingConfigurationParameterProvider.FittingProgressParameter,
                            ParameterPermission.ReadWrite);
                }

                // A null brand makes SetupFastPair skip writing the Fast Pair defaults.
                this._brand = fastPairBrand;
                this._untranslatedZenrovioMarketingSeries = untranslatedZenrovioMarketingSeries;
            }

            // ReSharper disable once PossibleUnintendedReferenceComparison
            if (this.IsScifEnabled != null && this.IsPatientBleBlocked != null)
            {
                // SCIF and BLE blocking depend on each other in both directions through a mutual
                // exclusion rule. Because the rule is wrapped with IgnoreWhenDeserializing, it is
                // not enforced while stored settings load. The returned handles are not stored, so
                // these links last as long as the adjustments do.
                this.IsScifEnabled.DependsOn(
                    this.IsPatientBleBlocked,
                    MutuallyExclusiveAdjustmentsPositionRule.Common.IgnoreWhenDeserializing());
                this.IsPatientBleBlocked.DependsOn(
                    this.IsScifEnabled,
                    MutuallyExclusiveAdjustmentsPositionRule.Common.IgnoreWhenDeserializing());
            }
        }

        /// <summary>
        /// Only full mode has a FittingFormula, so the audiogram rule and the deserialization hook
        /// are created only there; _patientInfo is passed along even if it is null.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // ReSharper disable once PossibleUnintendedReferenceComparison
            if (this.FittingFormula != null)
            {
                this._fittingFormulaDependsOnAudiogramRule =
                    new Rules.FittingFormulaEnabledDependsOnAudiogramRule(this, this._patientInfo);

                // This must be subscribed after resolution, because the notifier field is injected
                // and is not yet set in the constructor.
                this._deserializationNotifier.DeserializationCompleted += this.DeserializationNotifierOnDeserializationCompleted;
            }
        }

        /// <summary>
        /// Runs once the other side is resolved and links each adjustment to its counterpart with a
        /// mirror rule, but only when both sides have it. Each handle is kept for later disposal.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (this.IsScifEnabled != null)
            {
                if (this._otherSideFittingConfigurationFeature?.IsScifEnabled != null)
                {
                    this._binauralAdjustmentDependencies.Add(this.IsScifEnabled.DependsOn(this._otherSideFittingConfigurationFeature.IsScifEnabled, MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing()));
                }
            }

            if (this.IsPatientBleBlocked != null)
            {
                if (this._otherSideFittingConfigurationFeature?.IsPatientBleBlocked != null)
                {
                    this._binauralAdjustmentDependencies.Add(this.IsPatientBleBlocked.DependsOn(this._otherSideFittingConfigurationFeature.IsPatientBleBlocked, MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing()));
                }
            }
        }

        /// <summary>
        /// Disposes every binaural link and then empties the list, so a new binaural resolution
        /// starts clean and a repeated call does nothing.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (var dependency in this._binauralAdjustmentDependencies)
            {
                dependency.Dispose();
            }

            this._binauralAdjustmentDependencies.Clear();
        }

        private void DeserializationNotifierOnDeserializationCompleted(
            object sender,
            EventArgs e)
        {
            // Reapplied after every load, because a deserialized formula can conflict with the
            // loaded audiogram.
            this._fittingFormulaDependsOnAudiogramRule?.Apply(this.FittingFormula);

            if (!this._deserializedOnce)
            {
                this._deserializedOnce = true;

                // Subscriptions wait for the first deserialization, so that changes caused while
                // the initial state loads do not trigger the rule.
                this._patientInfo.AudiogramChanged += this.OnAudiogramChanged;
                this.FittingFormula.PositionChanged += this.OnFittingFormulaChanged;

                this.SetupFastPair();
            }
        }

        private void OnAudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            // Audiogram events arrive for both ears, so only changes for this aid's own side
            // re-run the rule.
            if (e.Side == this.Side.Position.AsEnum())
            {
                this._fittingFormulaDependsOnAudiogramRule?.Apply(this.FittingFormula);
            }
        }

        private void OnFittingFormulaChanged(object sender, PositionChangedEventArgs<FittingFormulaName> e)
        {
            // The rule runs only when the formula leaves Dslio5Rule. For example, a change from
            // Dslio5Rule to Music applies it, while a change from Music to Dslio5Rule does not.
            if (e.OldPosition == FittingFormulaName.Dslio5Rule && e.NewPosition != FittingFormulaName.Dslio5Rule)
            {
                this._fittingFormulaDependsOnAudiogramRule?.Apply(this.FittingFormula);
            }
        }

        /// <summary>
        /// Writes brand and series defaults into the three Fast Pair parameters, and only when all
        /// three providers and the brand are present. The lookup's out value is discarded.
        /// </summary>
        private void SetupFastPair()
        {
            // ReSharper disable once PossibleUnintendedReferenceComparison
            if (this._fastPairModelId != null && this._fastPairAntiSpoofingPrivateKey != null &&
                this._fastPairEnabled != null && this._brand != null)
            {
                var devicesSpecificValues = FastPairConfiguration.GetDefaultGoogleFastPairParametersForBrandAndSeries(this._brand, this._untranslatedZenrovioMarketingSeries, out _);

                // The cast unboxes the stored object. A mismatched stored type throws
                // InvalidCastException.
                this._fastPairModelId.ParameterValue = (int)devicesSpecificValues[new ParameterIdentifier("BleGoogleFastPair", "BleGoogleFastPairModelId")];
                // Each value is taken by a fixed identifier from the lookup result and cast to the
                // provider's type.
                this._fastPairAntiSpoofingPrivateKey.ParameterValue = (List<byte>)devicesSpecificValues[new ParameterIdentifier("BleGoogleFastPair", "BleGoogleFastPairEncryptedAntiSpoofingPrivateKey")];
                this._fastPairEnabled.ParameterValue = (bool)devicesSpecificValues[new ParameterIdentifier("BleSystem", "BleFeatureGoogleFastPairEnable")];
            }
        }

        // ReSharper disable once UnusedMember.Global
        public IAdjustment<HearingAidSide> Side { get; }

        public IAdjustment<FittingFormulaName> FittingFormula { get; }

        public IWirelessConfiguration WirelessConfiguration =>
            this._wirelessConfiguration;

        /// <summary>
        /// Reads null when the demo-unit provider was not created. The setter ignores a null value
        /// and also does nothing when the provider is missing.
        /// </summary>
        public bool? IsDemoUnit
        {
            get => this._isDemoUnit?.ParameterValue;
            set
            {
                if (this._isDemoUnit != null && value.HasValue)
                {
                    this._isDemoUnit.ParameterValue = value.Value;
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        public ScifCompatibility ScifCompatibility { get; }

        public IAdjustment<bool> IsPatientBleBlocked { get; }

        /// <summary>
        /// With full support, the answer is the IsScifEnabled position. In every other case the
        /// separate provider is read, which gives null unless the device requires branding from the
        /// suite.
        /// </summary>
        public bool? IsScifAllowed
        {
            get
            {
                if (this.ScifCompatibility == ScifCompatibility.FullySupported)
                {
                    return this.IsScifEnabled.Position;
                }

                return this._isScifAllowed?.ParameterValue;
            }

            set
            {
                // Writing is allowed only when the device requires branding from the suite. A null
                // value reaches value.Value, which throws InvalidOperationException.
                if (this.ScifCompatibility == ScifCompatibility.None ||
                    this.ScifCompatibility == ScifCompatibility.FullySupported)
                {
                    throw new InvalidOperationException(
                        this.ScifCompatibility == ScifCompatibility.None
                            ? "This device does not support SCIF. It is illegal to set this parameter."
                            : "This device fully supports SCIF. The IsScifEnabled adjustment should be used instead.");
                }

                this._isScifAllowed.ParameterValue = value.Value;
            }
        }

        public IAdjustment<bool> IsScifEnabled { get; }

        public string SerialNumber
        {
            get => this._serialNumber.ParameterValue;
            set => this._serialNumber.ParameterValue = value;
        }

        /// <summary>
        /// The getter falls back to false when the provider is missing, but the setter requires it.
        /// The two test modes exclude each other: setting this to true writes false to
        /// IsAidInTestMode. That setter clears this flag only when it is given true, so the calls
        /// do not loop.
        /// </summary>
        public bool InUserTestMode
        {
            get => this._inUserTestMode?.ParameterValue ?? false;
            set
            {
                this._inUserTestMode.ParameterValue = value;
                if (value)
                {
                    this.IsAidInTestMode = false;
                }
            }
        }

        /// <summary>
        /// The mirror of InUserTestMode: setting true clears InUserTestMode, while setting false
        /// leaves it unchanged.
        /// </summary>
        public bool IsAidInTestMode
        {
            get => this._isAidInTestMode?.ParameterValue ?? false;

            set
            {
                this._isAidInTestMode.ParameterValue = value;
                if (value)
                {
                    this.InUserTestMode = false;
                }
            }
        }

        /// <summary>
        /// The lock code is held by the parameter provider object, not by a value provider in this
        /// class.
        /// </summary>
        public int HearingAidLockCode
        {
            get => this._mdaParameterIdentifierProvider.HearingAidLockCode;
            set => this._mdaParameterIdentifierProvider.HearingAidLockCode = value;
        }

        public DateTimeOffset FittingTime
        {
            get => this._mdaParameterIdentifierProvider.FittingTime;
            set => this._mdaParameterIdentifierProvider.FittingTime = value;
        }

        public bool IsChangedByBestFitPro
        {
            get => this._isChangedByBestFitProParameterValueProvider.ParameterValue;
            set => this._isChangedByBestFitProParameterValueProvider.ParameterValue = value;
        }

        public bool ReceiverChangeInProgress
        {
            get => this._receiverChangeInProgress.ParameterValue;
            set => this._receiverChangeInProgress.ParameterValue = value;
        }

        public bool IsFirmwareUpdateInProgress => this._mdaParameterIdentifierProvider.IsFirmwareUpdateInProgress;

        public bool AcousticOptionsPromptOccurred
        {
            get => this._mdaParameterIdentifierProvider.AcousticOptionsPromptOccurred;
            set => this._mdaParameterIdentifierProvider.AcousticOptionsPromptOccurred = value;
        }

        public bool CheckForFittingFormulaConflict
        {
            get => this._checkForFittingFormulaConflict.ParameterValue;
            set => this._checkForFittingFormulaConflict.ParameterValue = value;
        }

        public bool? FirstTargetMatchAppliedToMemorySix
        {
            get => this._firstTargetMatchAppliedToMemorySix?.ParameterValue;
            set
            {
                if (this._firstTargetMatchAppliedToMemorySix != null && value.HasValue)
                {
                    this._firstTargetMatchAppliedToMemorySix.ParameterValue = value.Value;
                }
            }
        }

        public bool AllowedToBeReadByAnyZenrovioInspire
        {
            get => this._allowedToBeReadByAnyZenrovioInspire.ParameterValue;
            set => this._allowedToBeReadByAnyZenrovioInspire.ParameterValue = value;
        }

        /// <summary>
        /// A preset uses the Music formula when its Meco preset has dedicated music enabled or its
        /// environment is set to Music. Because &amp;&amp; binds tighter than ||, each of these
        /// checks is guarded by its own null test. Any other preset gets the global FittingFormula
        /// position.
        /// </summary>
        public FittingFormulaName GetFittingFormulaForPreset(int presetIndex)
        {
            if (this._mecoFeature != null && this._mecoFeature.FeaturePresets[presetIndex].GetIsDedicatedMusicEnabled()
                || (this._environmentsFeature != null && this._environmentsFeature.FeaturePresets[presetIndex]
                    .Environment.Position == EnvironmentName.Music))
            {
                return FittingFormulaName.Music;
            }

            return this.FittingFormula.Position;
        }

        /// <summary>
        /// Piccolo devices return the first provider's value as text, or null when that value is
        /// null. Other devices combine three values as uppercase hex in invariant culture, padded
        /// to 8, 8 and 4 digits. For example, the values 255, 16 and 1 give
        /// "000000FF-00000010-0001".
        /// </summary>
        public string UniqueDeviceId
        {
            get
            {
                if (this._isPiccolo)
                {
                    return this._uniqueDeviceIdParameterValueProviders[0].ParameterValue?.ToString();
                }

                return string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0:X8}-{1:X8}-{2:X4}",
                    this._uniqueDeviceIdParameterValueProviders[0].ParameterValue,
                    this._uniqueDeviceIdParameterValueProviders[1].ParameterValue,
                    this._uniqueDeviceIdParameterValueProviders[2].ParameterValue);
            }
        }

        /// <summary>
        /// The stored integer is cast directly to the enum. Without a provider, the getter reports
        /// NotStarted and the setter drops the value.
        /// </summary>
        public FittingProgress FittingProgress
        {
            get
            {
                if (this._fittingProgress == null)
                {
                    return FittingProgress.NotStarted;
                }

                return (FittingProgress)this._fittingProgress.ParameterValue;
            }
            set
            {
                if (this._fittingProgress != null)
                {
                    this._fittingProgress.ParameterValue = (int)value;
                }
            }
        }

        public bool IsResetToFactorySettingsInProgress => this._isResetSettingsInProgress.ParameterValue;
    }
}
