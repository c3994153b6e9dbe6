using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.ParameterSet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Scripts.Strategies
{
    public class GetSimulatedTargetDeviceWithOverridesParameterSet : GetMigrationParameterSet
    {
        private const ushort FittingGroupId = 85;
        private const ushort ConstantContextId = 67;

        private static readonly ParameterIdentifier FirmwareConfigParameterId = new ParameterIdentifier("System", "FittingCompatibilityInformation");

        private readonly ILogicalEntityPreservationSet _parametersToPreserve;
        private readonly LogicalMetadataAndDeviceConfiguration _sourceMetadataAndConfiguration;
        private readonly LogicalMetadataAndDeviceConfiguration _targetMetadataAndConfiguration;
        private readonly ITargetImageSimulatedConfigurationParametersGenerator _targetFirmwareParameterSetGenerator;
        private readonly ISimulatedHearingAidControllerFactory _simulatedHearingAidControllerFactory;
        private readonly IFirmwareUpgradePathSpecificParameterOverrides _optionalUpgradePathSpecificOverrides;
        private readonly IReadOnlyCollection<ParameterIdentifier> _newParametersInTargetFirmware;
        private readonly IManufacturingVariationDataProvider _manufacturingVariationDataProvider;
        private readonly RepositoryContainer _repositoryContainer;
        private readonly IHearingAidConfigurationFactory _hearingAidConfigurationFactory;

        /// <summary>
        /// The multi-tone migration and the interface versions come from the source and target
        /// logical metadata; the variation data comes from the repository container.
        /// </summary>
        public GetSimulatedTargetDeviceWithOverridesParameterSet(
            ILogicalEntityPreservationSet parametersToPreserve,
            LogicalMetadataAndDeviceConfiguration sourceMetadataAndConfiguration,
            LogicalMetadataAndDeviceConfiguration targetMetadataAndConfiguration,
            ITargetImageSimulatedConfigurationParametersGenerator targetFirmwareParameterSetGenerator,
            ISimulatedHearingAidControllerFactory simulatedHearingAidControllerFactory,
            RepositoryContainer repositoryContainer,
            ICategorizedLogger log,
            DigitalInstrumentValues targetDeviceValueOverrides = null,
            IFirmwareUpgradePathSpecificParameterOverrides optionalUpgradePathSpecificOverrides = null)
            : base(new MultiToneParameterMigration(sourceMetadataAndConfiguration.LogicalParameterMetadata, targetMetadataAndConfiguration.LogicalParameterMetadata, log),
                   sourceMetadataAndConfiguration.LogicalParameterMetadata.Definition.LogicalParameterInterfaceVersion,
                   targetMetadataAndConfiguration.LogicalParameterMetadata.Definition.LogicalParameterInterfaceVersion,
                   log,
                   targetDeviceValueOverrides)
        {
            _parametersToPreserve = parametersToPreserve.ThrowIfNull(nameof(parametersToPreserve));
            _sourceMetadataAndConfiguration = sourceMetadataAndConfiguration;
            _targetMetadataAndConfiguration = targetMetadataAndConfiguration;
            _targetFirmwareParameterSetGenerator = targetFirmwareParameterSetGenerator.ThrowIfNull(nameof(targetFirmwareParameterSetGenerator));
            _simulatedHearingAidControllerFactory = simulatedHearingAidControllerFactory.ThrowIfNull(nameof(simulatedHearingAidControllerFactory));
            _repositoryContainer = repositoryContainer.ThrowIfNull(nameof(repositoryContainer));
            _optionalUpgradePathSpecificOverrides = optionalUpgradePathSpecificOverrides;
            _manufacturingVariationDataProvider = repositoryContainer.GetRepository<IManufacturingVariationDataProvider>();
            _hearingAidConfigurationFactory = HearingAidConfigurationFactory.Common;
        }

        public override ScriptParameterSet GetDfuMigrationParameterSet(DigitalInstrumentValues sourceDeviceValues, DigitalInstrumentValues targetFirmwareDefaults)
        {
            // Fitting takes everything from the logical model
            Log.Info("GetDfuMigrationParameterSet called in GetSimulatedTargetDeviceWithOverridesParameterSet.");
            DigitalInstrumentValues targetDeviceComputedOverrides = TargetDeviceManualOverrides;
            var parameterSet = new ScriptParameterSet(sourceDeviceValues, targetFirmwareDefaults);

            object variationPackageIdObj;
            int variationPackageId;
            // The package ID must be a boxed int; any other numeric type is rejected with the same
            // error as a missing key.
            if (sourceDeviceValues.TryGetValue(Mda.ManufacturingVariationPackageId, out variationPackageIdObj) && variationPackageIdObj is int)
            {
                variationPackageId = (int)variationPackageIdObj;
            }
            else
            {
                var errorMessage = $"The {nameof(Mda.ManufacturingVariationPackageId)} wasn't in {nameof(sourceDeviceValues)} or {variationPackageIdObj} wasn't an integer.";
                Log.Error(errorMessage);
                throw new ArgumentException(errorMessage, nameof(sourceDeviceValues));
            }

            // Check if this is an unknown (deprecated) variation package.  If it is, pass zero to the simulator. If not, load it.
            if (CheckForUnknownVariationPackageAndRegisterAffectedParameters(sourceDeviceValues, variationPackageId))
            {
                Log.Info($"The variation package ID {variationPackageId} is unknown, substituting zero for simulation.");
                variationPackageId = 0;
            }

            // Construct a simulated hearing aid for the target configuration.
            using (var simulatedHearingAidController = _simulatedHearingAidControllerFactory.CreateSimulatedHearingAidController(
                _targetMetadataAndConfiguration.HearingAidConfiguration, _targetMetadataAndConfiguration.FirmwareConfiguration, variationPackageId))
            {
                DigitalInstrumentValues targetImageSimulatedFactorySettings = null;

                targetImageSimulatedFactorySettings = _targetFirmwareParameterSetGenerator.GetFactorySettingsDigitalInstrumentValues(
                    simulatedHearingAidController.VirtualHearingAid.HearingAidConfiguration,
                    simulatedHearingAidController.VirtualHearingAid.ElectroAcousticModel,
                    _targetMetadataAndConfiguration.FirmwareConfiguration,
                    variationPackageId);

                DigitalInstrumentValues requiredTargetValues = null;

                // Required target values stay null without path-specific overrides; they are only
                // passed back into the same overrides object later.
                if (_optionalUpgradePathSpecificOverrides != null)
                {
                    requiredTargetValues = _optionalUpgradePathSpecificOverrides.GetRequiredTargetDeviceParameterValues(targetImageSimulatedFactorySettings);
                }

                // Migrate virtual IV multi-tone broken frequency values
                DigitalInstrumentValues migratedBrokenFrequency = MultiToneMigration.GetMigratedTargetImageMultiTones(parameterSet.SourceDeviceValues,
                    targetImageSimulatedFactorySettings, _parametersToPreserve, null);

                // Migrated multi-tone values overwrite the simulated factory values before
                // serialization, so the serialized baseline carries them.
                targetImageSimulatedFactorySettings.AddRange(migratedBrokenFrequency);

                // Take the simulated device and serialize it, we'll pass these values down as the target device simulated firmware defaults.
                // This has the effect of only retaining parameters that we _explicitly_ overrode so that we avoid weird issues where
                // the _serialized_ values differ from the settings in the _logical_ model.
                DigitalInstrumentValues simulatedTargetUntranslated;
                // When the source holds multi-tones that need translation, the translated values
                // replace the source values for every later step, including preservation copying.
                if (TransformMultiTonesIntoNativeParametersIfRequired(parameterSet.SourceDeviceValues, out simulatedTargetUntranslated))
                {
                    parameterSet.SourceDeviceValues = simulatedTargetUntranslated;
                }

                // Set the firmware config parameter values, so that we'll store it to the simulated hearaid in SerializeSimulatedTargetImageHearingAid.
                var firmwareConfiguration = _targetMetadataAndConfiguration.FirmwareConfiguration;
                // Order is fixed: platform ID, platform version, firmware ID, fitting breaking
                // version, fitting compatible version; the same array goes into the serialized
                // baseline and the overrides.
                var firmwareConfigForSerialization = new int[] { firmwareConfiguration.PlatformID, firmwareConfiguration.PlatformVersion, firmwareConfiguration.FirmwareID, firmwareConfiguration.FittingBreakingVersion,
                    firmwareConfiguration.FittingCompatibleVersion };

                // Add, not indexer assignment, so this expects the simulated factory settings not
                // to already contain this parameter.
                targetImageSimulatedFactorySettings.Add(FirmwareConfigParameterId, firmwareConfigForSerialization);

                // Migrate preserved parameter values from the source to the simulated target default firmware values. We do this so that when we serialize the simulated hearing aid,
                // which writes out all the logical model parameter group values, we preserve the filtered values as they are incorporated in the .sim file we save for later.
                // This way, we can leverage the existing session alteration logic to merge in the updates, which prevents us having to write a special merge routine.
                CopyPreservedElementValuesFromSourceToTargetForSerialization(parameterSet.SourceDeviceValues, targetImageSimulatedFactorySettings);

                DigitalInstrumentValues simulatedTargetHearingAid = _targetFirmwareParameterSetGenerator.SerializeSimulatedTargetImageHearingAid(
                        simulatedHearingAidController.VirtualHearingAid, targetImageSimulatedFactorySettings);

                // Incorporate any required target overrides through process d.
                var overrides = targetDeviceComputedOverrides ?? new DigitalInstrumentValues();

                if (_optionalUpgradePathSpecificOverrides != null)
                {
                    var processDTargetDeviceOverrides = _optionalUpgradePathSpecificOverrides.GetPathSpecificParameterOverrides(requiredTargetValues, parameterSet.SourceDeviceValues, _parametersToPreserve, simulatedHearingAidController);

                    var nonOverriddenProcessDValues = processDTargetDeviceOverrides;

                    if (_newParametersInTargetFirmware != null)
                    {
                        // Of the path-specific overrides, only those naming parameters new to the
                        // target go into the baseline; the rest are routed into the override set
                        // below.
                        nonOverriddenProcessDValues = nonOverriddenProcessDValues.Intersect(_newParametersInTargetFirmware);
                    }

                    simulatedTargetHearingAid.AddRange(nonOverriddenProcessDValues);

                    // Intersect here keeps the caller's entries whose keys also appear in the
                    // path-specific set; these overlaps are only logged and left as the caller set
                    // them.
                    var isolatedManualOverrideOverlaps = new DigitalInstrumentValues(overrides.Intersect(processDTargetDeviceOverrides));

                    if (isolatedManualOverrideOverlaps.Count > 0)
                    {
                        Log.Warn($"Parameters were manually overridden by the caller, but also have modified values as part of the product upgrade. The caller's values will take precedence. Parameters: {Environment.NewLine}\t{isolatedManualOverrideOverlaps}");
                    }

                    // Path-specific overrides not placed in the baseline become target overrides,
                    // except where the caller already set a manual override, so the caller's value
                    // wins.
                    var arbitraryTargetOverrides = processDTargetDeviceOverrides.Except(nonOverriddenProcessDValues.Keys);

                    overrides.AddRange(arbitraryTargetOverrides.Except(isolatedManualOverrideOverlaps.Keys));
                }
                
                // The firmware configuration is forced into the overrides unless the caller
                // supplied one, so the target always records the target platform and firmware
                // versions.
                if (!overrides.ContainsKey(FirmwareConfigParameterId))
                {
                    overrides.Add(FirmwareConfigParameterId, firmwareConfigForSerialization);
                }

                // Why are there two parameter sets here, even though FFU only emits 1 but we emit two?
                // Well, we get a simulated target from FFU, then we overridden a bunch of stuff on top of it, and that becomes
                // the value here. We want to keep the simulation because there's a lot in there.
                parameterSet.TargetBaselineValues = simulatedTargetHearingAid;
                // Overrides are applied over the serialized baseline, so entries here take
                // precedence over simulated values.
                parameterSet.TargetValueOverrides = overrides;

                // Runs last so both the baseline and the overrides are converted to native
                // multi-tone values.
                TransformTargetDeviceMultiTonesToNativeValues(parameterSet);

                return parameterSet;
            }
        }

        private static bool TryGetContextAndParameter(ILogicalFirmwareMetadata metadata, ParameterIdentifier identifier,
            out (ILogicalParameterContext, ILogicalParameter) entities)
        {
            // Left as default when the lookup fails; callers only read it on a true result.
            entities = default;

            var context = metadata.Contexts.FirstOrDefault(x => x.Name == identifier.Context);

            if (context == null)
            {
                return false;
            }

            foreach (var group in context.Groups)
            {
                // The first group holding a parameter with this name wins, so a name repeated
                // across groups resolves to the earliest group enumerated.
                var parameter = group.Value.Parameters.FirstOrDefault(p => p.Value.Name == identifier.Name);

                if (parameter.Value != null)
                {
                    entities = (context, parameter.Value);
                    return true;
                }
            }

            return false;
        }

        private bool CheckForUnknownVariationPackageAndRegisterAffectedParameters(DigitalInstrumentValues sourceDeviceValues, int variationPackageId)
        {
            // Zero is the baseline package in all known cases.  Non-zero is the variant ID. Valid variation package ids come from the BEast code,
            // and these reference specific combinations of manufacturing variations. FFU has an inventory of all known package IDs
            // and removed variation packages as their use is considered deprecated, which is useful info in the case of stripping the logical model
            // and migrating.
            if (variationPackageId == 0)
            {
                return false;
            }

            var sourceConfiguration = _hearingAidConfigurationFactory.CreateHearingAidConfiguration(_sourceMetadataAndConfiguration.HearingAidConfiguration, _repositoryContainer);
            var isSupportedVariationPackageIdAndAffectedParameters = _manufacturingVariationDataProvider.GetIsVariationPackageSupportedAndAffectedParameters(sourceConfiguration, variationPackageId);
            var affectedParameters = isSupportedVariationPackageIdAndAffectedParameters.Parameters;

            if (isSupportedVariationPackageIdAndAffectedParameters.IsSupported)
            {
                return false;
            }

            // Capacity assumes about 16 characters per parameter; it is only a starting size.
            var sb = new StringBuilder(affectedParameters.Count * 16);

            // The variation package is not supported, and it is one of the historically removed variation packages. We need to treat all modified parameters as part
            // of the baseline rather than user overrides, even if they are on the override list, and add them all to the parameter preservation set as long as they
            // still exist in the target firmware (will they ever not?)
            foreach (var parameter in affectedParameters)
            {
                // A parameter is preserved only if it exists in both firmwares; it is registered
                // with the source context and parameter, since those drive the source-side copy.
                if (!TryGetContextAndParameter(_targetMetadataAndConfiguration.LogicalParameterMetadata.Definition, parameter, out var targetEntities))
                {
                    Log.Info($"{parameter} was in the set of parameters affected by manufacturing variation packages, but it doesn't exist in the target firmware.");
                    continue;
                }

                if (!TryGetContextAndParameter(_sourceMetadataAndConfiguration.LogicalParameterMetadata.Definition, parameter, out var sourceEntities))
                {
                    Log.Info($"{parameter} was in the set of parameters affected by manufacturing variation packages, but it doesn't exist in the source firmware.");
                    continue;
                }

                _parametersToPreserve.AddParameterToPreserve(sourceEntities.Item1, sourceEntities.Item2);

                sb.AppendLine(parameter.ToString());
            }

            // Logs only when there were affected parameters, but the builder lists only those
            // found in both firmwares, so the list can be empty.
            if (affectedParameters.Count > 0)
            {
                Log.Info($"Variation package affected parameters that are preservation candidates:{Environment.NewLine}\t {sb}");
            }

            // True means unsupported, and the caller then simulates package zero.
            return true;
        }

        /// <summary>
        /// Writes source values to target values if the source values are retained by the parameter preservation set.
        /// For example, if Serial Number is preserved, it will take the source value and use it as the target value.
        /// </summary>
        /// <param name="sourceValues">Source values to copy to the target.</param>
        /// <param name="targetShipSettings">Target values to copy from the source.</param>
        private void CopyPreservedElementValuesFromSourceToTargetForSerialization(DigitalInstrumentValues sourceValues, DigitalInstrumentValues targetShipSettings)
        {
            // When we come out of an upgrade task we simply save to disk and we say see if it will fit.
            // We need to serialize the filtered parameters we're keeping. Note that these aren't fitting values,
            // so we need to push over the native data from the source values, parsed through the logical model

            var sourceMetadata = _sourceMetadataAndConfiguration.LogicalParameterMetadata.Definition;
            var targetMetadata = _targetMetadataAndConfiguration.LogicalParameterMetadata.Definition;

            var logicalEntityEquivalenceComparer =
                new LogicalParameterEntityEquivalenceComparator(targetMetadata, sourceMetadata.LogicalParameterInterfaceVersion, Log);

            IReadOnlyCollection<ElementRange> preservedElementRanges = null;

            // Iterate over the source contexts
            foreach (var eachContext in sourceMetadata.Contexts)
            {
                // We want to process persistent contexts only when we're serializing.
                if (!eachContext.IsPersistent)
                {
                    continue;
                }

                // See if we can find the corresponding context in the target context with the same ID.
                var targetContext = _targetMetadataAndConfiguration.LogicalParameterMetadata.Definition.Contexts.FirstOrDefault(x => x.Id == eachContext.Id);

                // Ensure the corresponding type exists in the newer firmware.
                if (targetContext == null)
                {
                    continue;
                }

                // This context is preserved, so just overwrite the NSID values from it.
                if (_parametersToPreserve.GetIsContextSelectedForPreservation(eachContext))
                {
                    // A preserved context copies every source value whose context name matches,
                    // ignoring case, including parameters missing from the target group layout.
                    targetShipSettings.AddRange(new DigitalInstrumentValues(sourceValues.Where(x => x.Key.Context.Equals(eachContext.Name, StringComparison.OrdinalIgnoreCase))));
                }
                else
                {
                    // Otherwise, check each group for preservation.
                    foreach (var eachGroup in eachContext.Groups.Values)
                    {

                        // The fitting group of the constant context is never copied from the
                        // source, even when it is selected for preservation.
                        if (eachGroup.Id == FittingGroupId && eachContext.Id == ConstantContextId)
                        {
                            continue;
                        }

                        // Ensure the corresponding group exists in the newer firmware.
                        if (!targetContext.Groups.TryGetValue(eachGroup.Id, out var targetGroup))
                        {
                            continue;
                        }

                        if (_parametersToPreserve.GetIsGroupSelectedForPreservation(eachContext, eachGroup))
                        {
                            // Copy all values between source and target in this group.
                            foreach (var eachParameter in eachGroup.Parameters)
                            {
                                // Whole-group preservation copies by name without checking the
                                // parameter exists in the target group or is equivalent, unlike
                                // the per-parameter path below.
                                targetShipSettings.AddRange(new DigitalInstrumentValues(sourceValues.Where(x => x.Key.Equals(new ParameterIdentifier(eachContext.Name, eachParameter.Value.Name)))));
                            }

                            continue;
                        }

                        // Process each parameter individually.

                        foreach (var eachParameter in eachGroup.Parameters.Values)
                        {
                            // Ensure it exists in the target logical model. If not, ignore it.
                            if (!targetGroup.Parameters.TryGetValue(eachParameter.Id, out var targetParameter))
                            {
                                continue;
                            }

                            var thisIdentifier = new ParameterIdentifier(eachContext.Name, eachParameter.Name);

                            // If they're logically equivalent and the parameter is preserved, write the source to the target.
                            if (logicalEntityEquivalenceComparer.GetIsParameterDefinitionEquivalent(eachParameter) &&
                                _parametersToPreserve.GetIsEntireParameterSelectedForPreservation(eachContext, eachParameter))
                            {
                                // The indexer read throws if the source values lack this
                                // parameter.
                                targetShipSettings[new ParameterIdentifier(eachContext.Name, eachParameter.Name)] = sourceValues[new ParameterIdentifier(eachContext.Name, eachParameter.Name)];

                                continue;
                            }

                            // If it has element ranges, we need to migrate them and write these into the source's native storage.
                            // The logical model code will convert back to BEast interface values, then the FFU migration normal processing
                            // will finally convert back into native storage from the BEast interface value before evaluating the metadata.
                            if (_parametersToPreserve.TryGetParameterElementRangesSelectedForPreservation(eachContext, eachParameter, out preservedElementRanges))
                            {
                                // Preserved source elements are merged into the current target
                                // value, so the target keeps its own values outside the preserved
                                // ranges.
                                var serializationOverlaytargetValues = MigrationHelpers.GetTargetParameterValueWithPreservedSourceElements(sourceValues, targetShipSettings,
                                    thisIdentifier, preservedElementRanges, eachParameter, targetParameter, Log);

                                targetShipSettings.AddRange(serializationOverlaytargetValues);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the new parameter identifiers between the source metadata and target metadata.
        /// </summary>
        /// <param name="sourceMetadata">Source metadata to consider.</param>
        /// <param name="targetMetadata">Target metadata to consider.</param>
        /// <returns>The list of new parameter identifiers in the target firmware not present in the source firmware.</returns>
        private static IReadOnlyCollection<ParameterIdentifier> GetNewParameterIdentifiersInTargetFirmware(ILogicalFirmwareMetadata sourceMetadata, ILogicalFirmwareMetadata targetMetadata)
        {
            var newContextIds = targetMetadata.Contexts.Select(x => x.Id)
                .Except(sourceMetadata.Contexts.Select(x => x.Id))
                .ToList();

            var newGroups = new Dictionary<ushort, IReadOnlyCollection<ILogicalParameter>>();

            // 16 charcters in a paramter name seems to be a very good estimate across our current logical model.
            var newParameterNames = new List<ParameterIdentifier>(newContextIds.Count * 16);

            // There's always an entirely new context, because there's new paramter groups which always cause a new AFS context to enter the system.
            foreach (var targetContext in targetMetadata.Contexts.Where(x => !newContextIds.Contains(x.Id)))
            {
                // We don't care about filtering these parameters as unpersisted match today.
                // If that never becomes true, we should filter here.  We need not worry about XML contexts, though.
                if (!targetContext.AfsFile)
                {
                    continue;
                }

                // Here we need to consider AFS contexts.
                var sourceContext = sourceMetadata.Contexts.Single(x => x.Id == targetContext.Id);
                newGroups.Clear();

                foreach (var targetGroup in targetContext.Groups)
                {
                    // Ignore the FG range parameter group.
                    if (targetGroup.Key == FittingGroupId)
                    {
                        continue;
                    }

                    // If there's a new group, we register the entire parameter set as new, as these never occur except by retargeting.
                    if (!sourceContext.Groups.TryGetValue(targetGroup.Key, out var sourceGroup))
                    {
                        newParameterNames.AddRange(targetGroup.Value.Parameters.Values.Select(x => new ParameterIdentifier(targetContext.Name, x.Name)));
                        continue;
                    }

                    // Process existing groups.
                    if (newGroups.TryGetValue(targetGroup.Key, out var adjustedGroups) && adjustedGroups == null)
                    {
                        continue;
                    }

                    if (!newGroups.TryGetValue(targetGroup.Key, out adjustedGroups))
                    {
                        // Parameters are matched by key within the group, so a parameter whose key
                        // exists in the source group but whose name changed is not reported as
                        // new.
                        adjustedGroups = targetGroup.Value.Parameters.Where(x => !sourceGroup.Parameters.ContainsKey(x.Key)).Select(x => x.Value).AsReadOnlyCollection();

                        // Storing null instead of an empty collection marks the group as already
                        // checked and empty, which the test above uses to skip it.
                        if (adjustedGroups.Count == 0)
                        {
                            adjustedGroups = null;
                        }
                        newGroups.Add(targetGroup.Key, adjustedGroups);
                    }

                    if (adjustedGroups != null && adjustedGroups.Count > 0)
                    {
                        newParameterNames.AddRange(adjustedGroups.Select(x => new ParameterIdentifier(targetContext.Name, x.Name)));
                    }
                }
            }

            // Handle new AFS contexts here
            foreach (var newTargetContext in targetMetadata.Contexts.Where(x => newContextIds.Contains(x.Id) && x.AfsFile))
            {
                foreach (var newGroup in newTargetContext.Groups.Values)
                {
                    newParameterNames.AddRange(newGroup.Parameters.Values.Select(x => new ParameterIdentifier(newTargetContext.Name, x.Name)).AsReadOnlyCollection());
                }
            }

            return newParameterNames.AsReadOnlyCollection();
        }
    }
}
