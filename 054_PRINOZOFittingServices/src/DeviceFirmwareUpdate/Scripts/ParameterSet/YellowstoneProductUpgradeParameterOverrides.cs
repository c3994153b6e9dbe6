namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.LogicalModel.Entity;
    using PRINOZO.Common.EAModel.AcousticTranslations;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.FirmwareControl;
    using PRINOZO.FCP.FirmwareServices;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
    using PRINOZO.FCP.Parameters;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Environments;
    using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
    using PRINOZO.VirtualFitting.Features.Meco;

    /// <summary>
    /// An implementation that returns a list of device parameter overrides for upgrading Calista Product and Calista Product R DAW to Yellowstone.
    /// </summary>
    public sealed class YellowstoneProductUpgradeParameterOverrides : IFirmwareUpgradePathSpecificParameterOverrides
    {
        /// <summary>
        /// The context identifier corresponding to Local UI in normal (non-Power Off Bypass) features.
        /// </summary>
        private const int _normalLocalUiFeatureMapId = 162;

        /// <summary>
        /// The context identifier corresponding to WiCROS TX UI in normal (non-Power Off Bypass) features.
        /// </summary>
        private const int _normalWiCrosTxFeatureMapId = 93;

        /// <summary>
        /// The context identifier corresponding to Local UI in Power Off Bypass features.
        /// </summary>
        private const int _blePowerOffLocalFeatureMapId = 257;

        /// <summary>
        /// The context identifier corresponding to WiCROS TX in Power Off Bypass features.
        /// </summary>
        private const int _blePowerOffWiCrosTxFeatureMapId = 258;

        /// <summary>
        /// The parameter group identifier corresponding to Adaptive Tuning Per Acoustic Environment.
        /// </summary>
        private const int _adaptiveTuningPerAcousticEnvironmentGroupId = 915;

        /// <summary>
        /// The parameter name for the extended press feature of push button 1.
        /// </summary>
        private const string PushButton1FeatureIdExtendedPress = "PushButton1FeatureIdExtendedPress";

        /// <summary>
        /// The parameter name for the extended press feature of push button 2.
        /// </summary>
        private const string PushButton2FeatureIdExtendedPress = "PushButton2FeatureIdExtendedPress";

        /// <summary>
        /// The context name for Normal Local UI.
        /// </summary>
        private const string NormalLocalUiFeatureMapContextName = "NormalLocalUiFeatureMap";
        
        /// <summary>
        /// The context name for Normal WiCrosTX.
        /// </summary>
        private const string NormalWiCrosTxContextName = "NormalWiCrosTxUiFeatureMap";
        
        /// <summary>
        /// The context name for BLE Power Off local UI.
        /// </summary>
        private const string BlePowerOffLocalUiFeatureMapContextName = "BlePowerOffLocalUiFeatureMap";
        
        /// <summary>
        /// The context name for BLE Power Off WiCrosTX.
        /// </summary>
        private const string BlePowerOffWiCrosTxUiFeatureMapContextName = "BlePowerOffWiCrosTxUiFeatureMap";

        /// <summary>
        /// The parameter name used to identify the Adaptive Tuning Slow Compressor Gain Offset At Threshold Knee Point for ML Level I.
        /// </summary>
        private const string AdaptiveTuningSlowCompressorGtkName = "AdaptiveTuningSlowCompressorGainOffsetAtThresholdKneePoint";

        /// <summary>
        /// The parameter name used to identify the Adaptive Tuning Slow Compressor Compression Ratio 3 for ML Level I.
        /// </summary>
        private const string AdaptiveTuningSlowCompressorCompressionRatio3Name = "AdaptiveTuningSlowCompressorCompressionRatio3";

        /// <summary>
        /// The feature map associated with the BLE_Power_Off_Indicator_InUse (without E2E support).
        /// </summary>
        private const string PowerOnRadioNoE2E = "PowerOnRadioNoE2e";

        /// <summary>
        /// The feature map associated with the BLE_Power_Off_Indicator_InUse.
        /// </summary>
        private const string PowerOnRadio = "PowerOnRadio";

        /// <summary>
        /// Used for logging messages.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        
        /// <summary>
        /// The connectivity capabilities of the device.
        /// </summary>
        private readonly ConnectivityCapabilities _deviceConnectivityCapabilities;

        /// <summary>
        /// The logical metadata from the source device.
        /// </summary>
        private readonly ILogicalFirmwareMetadata _sourceLogicalDefinition;

        /// <summary>
        /// The logical metadata from the target device.
        /// </summary>
        private readonly ILogicalFirmwareMetadata _targetLogicalDefinition;
        
        /// <summary>
        /// The device parameter identifier for "IndicatorPowerOffRadio-IndicatorEnable".
        /// </summary>
        private readonly ParameterIdentifier _airplaneModeIndicatorEnableId = new ParameterIdentifier("IndicatorPowerOffRadio", "IndicatorEnable");
        
        /// <summary>
        /// The device parameter identifier for "IndicatorPowerOffRadio-ToneEnable".
        /// </summary>
        private readonly ParameterIdentifier _airplaneModeToneEnableId = new ParameterIdentifier("IndicatorPowerOffRadio", "ToneEnable");

        /// <summary>
        /// Indicates to the product upgrade if this is a PC fitting session type.
        /// </summary>
        private readonly bool _isPcFittingSessionType;

        /// <summary>Initializes a new instance of the <see cref="YellowstoneProductUpgradeParameterOverrides"/> class.</summary>
        /// <param name="sourceDeviceMetadata">The logical metadata from the source device.</param>
        /// <param name="targetDeviceMetadata">The logical metadata from the target device.</param>
        /// <param name="deviceConnectivityCapabilities">Provides the connectivity capabilities of the device.</param>
        /// <param name="logger">A logger instance.</param>
        /// <param name="isPcFittingSessionType">Indicates to the product upgrade if this is a PC fitting session type.</param>
        public YellowstoneProductUpgradeParameterOverrides(
            ILogicalFirmwareMetadata sourceDeviceMetadata,
            ILogicalFirmwareMetadata targetDeviceMetadata,
            ConnectivityCapabilities deviceConnectivityCapabilities,
            ICategorizedLogger logger,
            bool isPcFittingSessionType)
        {
            this._logger = logger.ThrowIfNull(nameof(logger));
            this._deviceConnectivityCapabilities = deviceConnectivityCapabilities;
            this._sourceLogicalDefinition = sourceDeviceMetadata.ThrowIfNull(nameof(sourceDeviceMetadata));
            this._targetLogicalDefinition = targetDeviceMetadata.ThrowIfNull(nameof(targetDeviceMetadata));
            this._isPcFittingSessionType = isPcFittingSessionType;
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetRequiredTargetDeviceParameterValues(DigitalInstrumentValues targetDeviceFactorySettingsValues)
        {
            // Only the two power-off-radio layout contexts are required from the target's factory
            // settings; every other target parameter is left to the general upgrade flow.
            return new DigitalInstrumentValues(
                targetDeviceFactorySettingsValues
                .Where(x => x.Key.Context == BlePowerOffLocalUiFeatureMapContextName || x.Key.Context == BlePowerOffWiCrosTxUiFeatureMapContextName));
        }

        /// <inheritdoc />
        public DigitalInstrumentValues GetPathSpecificParameterOverrides(DigitalInstrumentValues targetFactorySettingsDeviceValues, DigitalInstrumentValues sourceDeviceValues, ILogicalEntityPreservationSet preservationSet, IHearingAidController simulatedTargetHac)
        {
            targetFactorySettingsDeviceValues.ThrowIfNull(nameof(targetFactorySettingsDeviceValues));
            sourceDeviceValues.ThrowIfNull(nameof(sourceDeviceValues));
            preservationSet.ThrowIfNull(nameof(preservationSet));

            var productUpgradeParameterOverrides =
                new DigitalInstrumentValues(targetFactorySettingsDeviceValues.Count());

            // The power-off layouts start from the target's factory values, so any entry not
            // overwritten later keeps its factory value in the result.
            productUpgradeParameterOverrides.AddRange(
                new DigitalInstrumentValues(
                    targetFactorySettingsDeviceValues
                        .Where(x => x.Key.Context == BlePowerOffLocalUiFeatureMapContextName)));
            productUpgradeParameterOverrides.AddRange(
                new DigitalInstrumentValues(
                    targetFactorySettingsDeviceValues
                        .Where(x => x.Key.Context == BlePowerOffWiCrosTxUiFeatureMapContextName)));

            // Single throws when the source metadata has zero or several contexts with this id,
            // which stops the upgrade before any override is built.
            var sourceNormalLocalUiFeatureMap =
                this._sourceLogicalDefinition.Contexts.Single(x => x.Id == _normalLocalUiFeatureMapId);
            var sourceNormalWiCrosTxFeatureMap =
                this._sourceLogicalDefinition.Contexts.Single(x => x.Id == _normalWiCrosTxFeatureMapId);

            // Only the two normal layout contexts are kept here; UpgradeLocalContext reads its
            // copy values from this subset alone.
            var localFeatureMapSourceDeviceValues =
                new DigitalInstrumentValues(
                    sourceDeviceValues
                        .Where(x => x.Key.Context == NormalLocalUiFeatureMapContextName || x.Key.Context == NormalWiCrosTxContextName));

            // Each normal layout is copied into its power-off-radio counterpart, so the wearer's
            // button assignments carry over instead of falling back to the factory layout.
            UpgradeLocalContext(_normalLocalUiFeatureMapId);
            UpgradeLocalContext(_normalWiCrosTxFeatureMapId);

            // Set the Power Off Radio feature maps to normal power on w/r based on the device's connectivity capabilities.
            if (this._deviceConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BleAndE2e))
            {
                // These assignments run after the copied layouts, so the extended press on both
                // buttons is always forced to a radio power-on feature, whatever the wearer had.
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffLocalUiFeatureMapContextName, PushButton1FeatureIdExtendedPress)] = PowerOnRadio;
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffLocalUiFeatureMapContextName, PushButton2FeatureIdExtendedPress)] = PowerOnRadio;
                // The WiCROS TX layout gets the no-E2E variant even when the device supports BLE
                // and E2E.
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffWiCrosTxUiFeatureMapContextName, PushButton1FeatureIdExtendedPress)] = PowerOnRadioNoE2E;
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffWiCrosTxUiFeatureMapContextName, PushButton2FeatureIdExtendedPress)] = PowerOnRadioNoE2E;
            }
            else if (this._deviceConnectivityCapabilities.HasFlag(ConnectivityCapabilities.E2eOnly))
            {
                // With neither BleAndE2e nor E2eOnly set, no branch runs and the extended-press
                // values stay as copied or factory set.
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffLocalUiFeatureMapContextName, PushButton1FeatureIdExtendedPress)] = PowerOnRadioNoE2E;
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffLocalUiFeatureMapContextName, PushButton2FeatureIdExtendedPress)] = PowerOnRadioNoE2E;
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffWiCrosTxUiFeatureMapContextName, PushButton1FeatureIdExtendedPress)] = PowerOnRadioNoE2E;
                productUpgradeParameterOverrides[new ParameterIdentifier(BlePowerOffWiCrosTxUiFeatureMapContextName, PushButton2FeatureIdExtendedPress)] = PowerOnRadioNoE2E;
            }

            // These values are always false.
            productUpgradeParameterOverrides[this._airplaneModeIndicatorEnableId] = false;
            // Both the indicator and its tone are turned off, so the airplane-mode indicator gives
            // neither a visual nor an audible signal after the upgrade.
            productUpgradeParameterOverrides[this._airplaneModeToneEnableId] = false;

            // The adaptive tuning copy needs the electroacoustic model to turn serialized device
            // data into modeled values, so it is skipped when the simulated device has none.
            if (this._isPcFittingSessionType && simulatedTargetHac.VirtualHearingAid.ElectroAcousticModel is not null)
            {
                var mecoFeature = simulatedTargetHac.GetComponent<IMecoFeature>();
                var adaptiveTuningFeature = simulatedTargetHac.GetComponent<IAdaptiveTuningFeature>();
                var environmentsFeature = simulatedTargetHac.GetComponent<IEnvironmentsFeature>();
                // If any of the three features is missing, the adaptive tuning values are skipped
                // without an error and the other overrides are still returned.
                if (mecoFeature is not null && environmentsFeature is not null && adaptiveTuningFeature is not null)
                {
                    // Make sure that the adaptive tuning values of the simulatedTargetHac are up-to-date
                    // before the slow compressor values are read back from it.
                    adaptiveTuningFeature.UpdateAdaptiveTuningValues();

                    // The simulated device is serialized after the update, so the slow compressor
                    // values come from the target's recomputed state and not from the source
                    // device.
                    var slowCompressorTables =
                        simulatedTargetHac.VirtualHearingAid.SerializationOrchestrator.Serialize()
                            .ToModeledValues(simulatedTargetHac.VirtualHearingAid.ElectroAcousticModel)
                            .ToDigitalValues();

                    // A target context counts as an acoustic environment when it holds the
                    // Adaptive Tuning Per Acoustic Environment group; for example, 5 such contexts
                    // give 20 parameter ids below.
                    var targetEnvironmentContexts =
                        this._targetLogicalDefinition.Contexts.Where(x =>
                            x.Groups.ContainsKey(_adaptiveTuningPerAcousticEnvironmentGroupId));

                    // create a list of parameters to copy over
                    var adaptiveTuningPerAcousticEnvironmentParameters =
                        new List<ParameterIdentifier>(targetEnvironmentContexts.Count() * 4); // 4 parameters per context

                    // Each environment gets gain offsets 1 to 3 at the threshold knee point plus
                    // compression ratio 3, four names built from a base name and an index suffix.
                    foreach (var contextAndParameters in targetEnvironmentContexts.Select(x =>
                                 new[]
                                 {
                                     new ParameterIdentifier(x.Name, $"{AdaptiveTuningSlowCompressorGtkName}1"),
                                     new ParameterIdentifier(x.Name, $"{AdaptiveTuningSlowCompressorGtkName}2"),
                                     new ParameterIdentifier(x.Name, $"{AdaptiveTuningSlowCompressorGtkName}3"),
                                     new ParameterIdentifier(x.Name, $"{AdaptiveTuningSlowCompressorCompressionRatio3Name}")
                                 }))
                    {
                        adaptiveTuningPerAcousticEnvironmentParameters.AddRange(contextAndParameters);
                    }

                    // Intersect keeps only the listed ids that the serialized values contain, so
                    // an environment lacking one of the four parameters just skips it.
                    productUpgradeParameterOverrides.AddRange(
                        slowCompressorTables.Intersect(adaptiveTuningPerAcousticEnvironmentParameters));
                }
            }

            return productUpgradeParameterOverrides;

            // Copies preserved parameters from one normal layout context of the source into the
            // matching power-off context of the target; the id must be one of the two normal
            // layout ids, as any other id maps to WiCROS TX.
            void UpgradeLocalContext(int contextId)
            {
                var sourceContext =
                    this._sourceLogicalDefinition.Contexts.Single(x => x.Id == contextId);
                var newContextName =
                    contextId == _normalLocalUiFeatureMapId
                        ? BlePowerOffLocalUiFeatureMapContextName
                        : BlePowerOffWiCrosTxUiFeatureMapContextName;
                var targetContextId =
                    contextId == _normalLocalUiFeatureMapId
                        ? _blePowerOffLocalFeatureMapId
                        : _blePowerOffWiCrosTxFeatureMapId;
                var targetContext =
                    this._targetLogicalDefinition.Contexts.Single(x => x.Id == targetContextId);

                foreach (var eachSourceLogicalGroup in sourceContext.Groups.Values)
                {
                    // Groups and parameters missing from the target context are skipped, so only
                    // entries present on both sides are copied.
                    if (targetContext.Groups.TryGetValue(eachSourceLogicalGroup.Id, out var eachTargetLogicalGroup))
                    {
                        foreach (var eachSourceLogicalParameter in eachSourceLogicalGroup.Parameters.Values)
                        {
                            // Is there a corresponding target parameter?
                            if (eachTargetLogicalGroup.Parameters.ContainsKey(eachSourceLogicalParameter.Id) && preservationSet.TryGetParameterElementRangesSelectedForPreservation(sourceContext, eachSourceLogicalParameter, out var elementRanges))
                            {
                                // This code path is not designed to handle partial migration.
                                // If this throws the code will need to be improved to handle partial migration. Right now
                                // Melverex UI only makes it possible to select the entire parameter.
                                if (elementRanges.Count != 1 || 
                                    elementRanges.Any(x => x.Count != eachSourceLogicalParameter.ElementCount))
                                {
                                    // The tripwire fires when preservation selects more than one
                                    // element range, or a range shorter than the whole parameter;
                                    // the copy below moves whole parameters only.
                                    _logger.Error($"A development tripwire was hit for parameter {sourceContext.Name}::{eachSourceLogicalParameter.Name} for the range of preserved elements selected in Melverex. The contextual UI upgrade code only supports migrating an entire parameter.");
                                    throw new InvalidOperationException($"Cannot migrate a partial range of parameter {sourceContext.Name}::{eachSourceLogicalParameter.Name}.");
                                }

                                // Only the source parameter's own values are taken, and each key
                                // is renamed to the power-off context; an element index is kept
                                // when the key has one.
                                var targetParameterValue = localFeatureMapSourceDeviceValues
                                                               .Intersect(
                                                                   new[]
                                                                   {
                                                                       new ParameterIdentifier(sourceContext.Name,
                                                                           eachSourceLogicalParameter.Name)
                                                                   })
                                                               .Select(kvp =>
                                                                   new KeyValuePair<ParameterIdentifier, object>(
                                                                       kvp.Key.Element is { } element
                                                                           ? new ParameterIdentifier(newContextName,
                                                                               kvp.Key.Name, element)
                                                                           : new ParameterIdentifier(newContextName,
                                                                               kvp.Key.Name), kvp.Value))
                                                               .ToList();

                                // A preserved parameter can be absent from the source values;
                                // adding nothing then keeps the target's factory value seeded at
                                // the start.
                                if (targetParameterValue.Any())
                                {
                                    productUpgradeParameterOverrides.AddRange(new DigitalInstrumentValues(
                                        targetParameterValue));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
