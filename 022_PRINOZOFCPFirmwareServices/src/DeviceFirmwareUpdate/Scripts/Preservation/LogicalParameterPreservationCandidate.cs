/*
 * Decides how one logical parameter's device value is carried into a target firmware image during
 * an update. The constructor resolves source and target contexts, rejects parameters that are
 * absent from the target or sit in a different context, and records caller overrides and the
 * selection. It then calls PrepareSelfAndDescendantsForMigrationToTarget, which checks definition
 * compatibility and has DetermineTargetImageParameterElementValues build the per-element target
 * array. Along the way it clears eligibility flags whenever a value has to change.
 * RegisterSelfAndDescendentsForMigration later reads those flags and registers a direct save,
 * registers the computed target values, or does nothing. The two eligibility flags start true and
 * are only ever cleared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

#nullable enable annotations

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public class LogicalParameterPreservationCandidate : LogicalEntityPreservationCandidate<ILogicalParameter>, ILogicalParameterPreservationCandidate
    {
        /// <summary>
        /// Instantiation of the parameter in the source firmware; its definition key supplies the
        /// source context index.
        /// </summary>
        [NotNull]
        private readonly IElementDefinition _sourceParameterDefinition;

        /// <summary>
        /// Element ranges chosen for preservation when only part of the parameter is selected;
        /// stays null when the whole parameter is selected, when nothing is selected or when the
        /// parameter is overridden.
        /// </summary>
        [CanBeNull]
        private readonly IReadOnlyCollection<ElementRange>? _sourceElementRangesToPreserve;

        /// <summary>
        /// Set only once PrepareSelfAndDescendantsForMigrationToTarget passes its early returns;
        /// looked up with _targetDefinitionLookupKey.
        /// </summary>
        [CanBeNull]
        private IElementDefinition? _targetParameterDefinition;

        /// <summary>
        /// True when the caller supplies an override for the target key, in which case no selection
        /// is recorded and no values are computed.
        /// </summary>
        private readonly bool _isParameterBeingOverridden;

        /// <summary>
        /// Cleared when the parameter has no target, no usable target context, a moved context, an
        /// override or a non-AFS target context; registration then logs and stops.
        /// </summary>
        private bool _canMigrateParameterAtAll = true;

        /// <summary>
        /// Cleared by any difference that prevents saving the source bytes unchanged: a moved
        /// parameter, an incompatible definition, added target elements, a remapped enum index or a
        /// value replaced by the ship value.
        /// </summary>
        private bool _isParameterEligibleForSaveOpcodes = true;

        /// <summary>
        /// Set only by DetermineTargetImageParameterElementValues; stays false if that method is
        /// never reached or returns before evaluating device values.
        /// </summary>
        private bool _doTargetValuesMatchFirmwareDefaults;

        /// <summary>
        /// Result of the equivalence comparator; when true, enum values are copied without name
        /// translation.
        /// </summary>
        public bool AreParameterDefinitionsIdentical { get; private set; }

        /// <summary>
        /// Final value per target element index, filled from the source device values and from the
        /// supply values for indexes the source lacks.
        /// </summary>
        [CanBeNull]
        private object[]? _elementValuesForTargetVersion;

        /// <summary>
        /// Key of the source parameter, built from its context, group and parameter indexes, used
        /// to find its parameter identifier.
        /// </summary>
        private readonly ElementKey _sourceDefinitionLookupKey;

        /// <summary>
        /// Left at its default when the constructor returns early, so it is only meaningful after
        /// the context checks have passed.
        /// </summary>
        private readonly ElementKey _targetDefinitionLookupKey;
        /// <summary>
        /// Mirrors _isParameterEligibleForSaveOpcodes as it stands after preparation; stays false
        /// on every early return from the constructor.
        /// </summary>
        public override bool CanPreserveEntireEntity { get; }
        /// <summary>
        /// True only when the containing group or the whole parameter is selected; partial
        /// selections go to _sourceElementRangesToPreserve instead.
        /// </summary>
        public override bool IsSelectedForPreservation { get; }
        /// <summary>
        /// Candidate for the containing parameter group; its selection state also selects this
        /// parameter.
        /// </summary>
        [NotNull]
        public ILogicalEntityPreservationCandidate<ILogicalParameterGroup> Ancestor { get; }

        /// <summary>
        /// Context in the source metadata whose index matches the instantiation's definition key.
        /// </summary>
        public ILogicalParameterContext SourceContext { get; }

        /// <summary>
        /// Null when the target definition is missing or no suitable AFS-backed context exists.
        /// </summary>
        public ILogicalParameterContext TargetContext { get; }

        public LogicalParameterPreservationCandidate([NotNull] IElementDefinition sourceParameterInstantiation,
            [NotNull] ILogicalEntityPreservationCandidate<ILogicalParameterGroup> containingGroupPreservationCandidate,
            [NotNull] DigitalInstrumentValues sourceDeviceValues,
            [NotNull] DigitalInstrumentValues? targetDeviceSimulatedFactorySettings,
            [NotNull] DigitalInstrumentValues targetFirmwareDefaults,
            [NotNull] ILogicalParameter sourceLogicalDefinition,
            [NotNull] ILogicalParameter targetLogicalDefinition,
            [NotNull] ILogicalParameterMigrationContext preservationContext,
            [NotNull] ICategorizedLogger logger)
            : base(
                sourceLogicalDefinition,
                preservationContext,
                sourceDeviceValues,
                targetDeviceSimulatedFactorySettings,
                targetFirmwareDefaults,
                logger,
                targetLogicalDefinition)
        {
            
            // The ancestor and the instantiation are validated first, because the source context
            // lookup below depends on the instantiation.
            Ancestor = containingGroupPreservationCandidate.ThrowIfNull(nameof(containingGroupPreservationCandidate));
            _sourceParameterDefinition = sourceParameterInstantiation.ThrowIfNull(nameof(sourceParameterInstantiation));
            // Single throws if no context, or more than one context, has the instantiation's
            // context index.
            SourceContext = SourceLogicalFirmwareMetadata.Definition.Contexts.Single(ctx => ctx.Index == _sourceParameterDefinition.DefinitionKey.ContextIndex);
            _sourceDefinitionLookupKey =
                new ElementKey(SourceContext.Index, SourceDefinition.ParameterGroup.Index, SourceDefinition.Index, -1);

            // A null target definition means the parameter does not exist in the target, so it can
            // be neither saved nor updated.
            if (TargetDefinition == null)
            {
                _canMigrateParameterAtAll = _isParameterEligibleForSaveOpcodes = false;
                return;
            }

            // The lookup may return a different context when the source context lacks the group;
            // the identity check below then rejects that case.
            TargetContext = GetTargetDefinitionContextOrNullIfNotFound()!;
            if (TargetContext == null)
            {
                _canMigrateParameterAtAll = _isParameterEligibleForSaveOpcodes = false;
                return;
            }

            // A parameter whose context changed cannot be written through the source context, so
            // migration is abandoned here rather than in preparation.
            if (TargetContext.Id != SourceContext.Id)
            {
                Logger.Info($"Parameter group {SourceContext.Name}::{Ancestor.Name} moved to {TargetContext.Name}::{Ancestor.Name}, {SourceDefinition.Name} can't be saved directly.");
                _canMigrateParameterAtAll = _isParameterEligibleForSaveOpcodes = false;
                return;
            }

            _targetDefinitionLookupKey =
                new ElementKey(TargetContext.Index, TargetDefinition.ParameterGroup.Index, TargetDefinition.Index, -1);

            // An override supplied by the caller takes precedence over any selection, so the
            // selection checks are skipped entirely.
            if (TargetElementKeysForSpecificOverrides?.ContainsKey(_targetDefinitionLookupKey) == true)
            {
                Logger.Info($"{TargetContext?.Name}::{TargetDefinition.ParameterGroup.Name}::{TargetDefinition.Name} is being overridden by the caller.");
                _isParameterBeingOverridden = true;
            }
            else
            {
                // A selected ancestor group implies that every element of this parameter is
                // selected.
                if (Ancestor.IsSelectedForPreservation || SourceLogicalEntityPreservationSet.GetIsEntireParameterSelectedForPreservation(SourceContext, SourceDefinition))
                {
                    Logger.Debug($"All elements of {SourceContext?.Name}::{SourceDefinition.ParameterGroup.Name}::{SourceDefinition.Name} are selected for preservation.");
                    IsSelectedForPreservation = true;
                }
                else if (SourceLogicalEntityPreservationSet.TryGetParameterElementRangesSelectedForPreservation(SourceContext, SourceDefinition, out var elementRangesToPreserve))
                {
                    // The message is built inside a lambda so the ranges are only enumerated when
                    // debug logging is enabled.
                    Logger.Debug(() =>
                    {
                        var logMessageBuilder = new StringBuilder($"Specific elements of {SourceContext?.Name}::{SourceDefinition.ParameterGroup.Name}::{SourceDefinition.Name} are selected for preservation." + Environment.NewLine);
                        foreach (var elementRange in elementRangesToPreserve)
                        {
                            logMessageBuilder.AppendLine($"\tRange selected for preservation starting at index {elementRange.Index} and element count {elementRange.Count}");
                        }

                        return logMessageBuilder.ToString();
                    });
                    _sourceElementRangesToPreserve = elementRangesToPreserve;
                }
            }

            // Preparation runs after the selection is recorded, because the value computation
            // reads IsSelectedForPreservation and the ranges.
            PrepareSelfAndDescendantsForMigrationToTarget();
            // Captures eligibility only after preparation, since preparation and value computation
            // can clear it.
            CanPreserveEntireEntity = _isParameterEligibleForSaveOpcodes;
        }

        /// <summary>
        /// Chooses between a direct save and a target value update, or skips registration when the
        /// flags show neither is needed.
        /// </summary>
        public override void RegisterSelfAndDescendentsForMigration(IParameterMigrationRegistrar migrationRegistrar, bool isAncestorBeingSavedOrCopiedDirectly)
        {
            // An ancestor saved or copied directly already carries this parameter's bytes, so a
            // parameter eligible for a save adds nothing.
            if (_isParameterEligibleForSaveOpcodes && isAncestorBeingSavedOrCopiedDirectly)
            {
                return;
            }

            // Overridden values are written by the caller, so nothing is registered here.
            if (_isParameterBeingOverridden)
            {
                Logger.Info($"{TargetContext?.Name}::{TargetDefinition.ParameterGroup.Name}::{TargetDefinition.Name} is being overridden with a specific value by a higher layer.");
                return;
            }

            if (!_canMigrateParameterAtAll)
            {
                Logger.Info($"Cannot preserve or update {SourceContext?.Name}::{SourceDefinition.ParameterGroup.Name}::{SourceDefinition.Name} without external intervention.");
                return;
            }

            // When the computed target values equal the firmware defaults and no ancestor copies
            // data, the new firmware already produces them.
            if (!isAncestorBeingSavedOrCopiedDirectly && _doTargetValuesMatchFirmwareDefaults)
            {
                return;
            }

            // A direct save requires a small parameter, in integer arithmetic: for example 32-bit
            // elements with 16 elements give 32*16/8 = 64 bytes, which passes both the
            // under-128-bytes and the under-64-elements tests. The script factory must also
            // support unencoded array saves.
            if (SourceDefinition.Properties.SizeInBits * SourceDefinition.ElementCount / 8 < 128 &&
                SourceDefinition.ElementCount < 64 &&
                ScriptElementFactory.SupportedScriptCommandCapabilities.Contains(DfuGetScriptCapabilities.SaveArrayUnencoded) &&
                _isParameterEligibleForSaveOpcodes)
            {
                // The identifier itself is not used; the lookup only confirms the source key is
                // mapped before registering, and fails with KeyNotFoundException otherwise.
                if (!SourceLogicalFirmwareMetadata.Instantiation.TryGetParameterIdentifier(_sourceDefinitionLookupKey,
                        out var parameterIdentifier))
                {
                    var notFoundException = new KeyNotFoundException($"Could not locate definition key {_sourceParameterDefinition.DefinitionKey} in the mapping of element keys to parameter identifiers.");
                    throw notFoundException;
                }

                // Registers the candidate so its source data is saved as is.
                migrationRegistrar.RegisterForPreservation(this);
            }
            else
            {
                // Rebuilds the same key as _targetDefinitionLookupKey to find the target
                // identifier.
                var targetDefinitionLookupKey = new ElementKey(TargetContext.Index, TargetDefinition.ParameterGroup.Index, TargetDefinition.Index, -1);
                if (!TargetLogicalFirmwareMetadata.Instantiation.TryGetParameterIdentifier(targetDefinitionLookupKey,
                        out ParameterIdentifier parameterIdentifier))
                {
                    var notFoundException = new KeyNotFoundException($"Could not locate definition key {targetDefinitionLookupKey} in the mapping of element keys to parameter identifiers.");
                    throw notFoundException;
                }

                // Writes the per-element values that DetermineTargetImageParameterElementValues
                // computed.
                migrationRegistrar.RegisterForTargetValueUpdate(targetDefinitionLookupKey, _elementValuesForTargetVersion!);
            }
        }

        /// <summary>
        /// Clears eligibility for overrides, non-AFS contexts, incompatible or moved definitions,
        /// then computes target values from the target's factory settings and firmware defaults.
        /// </summary>
        protected override void PrepareSelfAndDescendantsForMigrationToTarget()
        {
            // With an override, the firmware defaults are preferred and no values are computed.
            if (_isParameterBeingOverridden)
            {
                Logger.Info($"Target parameter {TargetContext?.Name}::{TargetDefinition.Name} has an override value specified and will not be preserved.");
                _isParameterEligibleForSaveOpcodes = _canMigrateParameterAtAll = false;
                PreferUpdatingFirmwareDefaultsToCopyingEntity = true;
                return;
            }

            // Only AFS-backed contexts are handled; other persistent contexts are left alone.
            if (!TargetContext.AfsFile)
            {
                Logger.Info($"{TargetContext?.Name}::{TargetDefinition.ParameterGroup.Name}::{TargetDefinition.Name} is a persistent non-AFS parameter, no script elements will be generated for it.");
                _isParameterEligibleForSaveOpcodes = _canMigrateParameterAtAll = false;
                return;
            }

            var sourceAndTargetDefinitionsAreInSameGroup = TargetDefinition.ParameterGroup.Id == SourceDefinition.ParameterGroup.Id;
            var targetAndSourceDefinitionsAreInSameContext = TargetContext.Id == SourceContext.Id;
            // Equivalence only controls enum translation below, while compatibility decides
            // whether a direct save is still possible.
            AreParameterDefinitionsIdentical = LogicalEntityEquivalenceComparator.GetIsParameterDefinitionEquivalent(SourceDefinition);
            if (!LogicalEntityEquivalenceComparator.GetIsParameterDefinitionCompatible(SourceDefinition))
            {
                _isParameterEligibleForSaveOpcodes = false;
            }

            // A moved parameter can still be updated with values but not saved directly.
            if (!targetAndSourceDefinitionsAreInSameContext || !sourceAndTargetDefinitionsAreInSameGroup)
            {
                Logger.Info($"Target parameter {TargetContext?.Name}::{TargetDefinition.ParameterGroup.Name}::{TargetDefinition.Name} has moved from {SourceContext.Name}::{SourceDefinition.ParameterGroup.Name}::{SourceDefinition.Name}.");
                _isParameterEligibleForSaveOpcodes = false;
            }

            // For this one Id the method stops before any values are computed, so
            // _elementValuesForTargetVersion stays null.
            if (Id == 851)
            {
                return;
            }

            // Resolves the target instantiation, which is needed to normalize the target value
            // sets by element index.
            _targetParameterDefinition = TargetLogicalFirmwareMetadata.Instantiation.ElementToDefinitionMap[_targetDefinitionLookupKey];

            // Either set may be null; DetermineTargetImageParameterElementValues falls back from
            // factory settings to firmware defaults.
            var simulatedTargetFactorySettings = _targetParameterDefinition.GetNormalizedParameterElementValuesByElementIndex(TargetLogicalFirmwareMetadata.Instantiation, TargetDeviceSimulatedFactorySettings);
            var targetFirmwareDefaults = _targetParameterDefinition.GetNormalizedParameterElementValuesByElementIndex(TargetLogicalFirmwareMetadata.Instantiation, TargetFirmwareDefaults);

            DetermineTargetImageParameterElementValues(simulatedTargetFactorySettings, targetFirmwareDefaults);
        }

        /// <summary>
        /// Null-conditional access keeps formatting from throwing when a definition or ancestor is
        /// missing.
        /// </summary>
        public override string ToString()
        {
            return $"{SourceContext?.Name}::{Ancestor?.Name}::{SourceDefinition?.Name}";
        }

        /// <summary>
        /// Builds _elementValuesForTargetVersion and decides whether those values equal the target
        /// firmware defaults, clearing save eligibility wherever a value differs from the source.
        /// </summary>
        private void DetermineTargetImageParameterElementValues(
            IReadOnlyDictionary<int, object> simulatedTargetFactorySettings,
            IReadOnlyDictionary<int, object> targetFirmwareDefaults)
        {
            // Retrieve user value for each index
            var sourceDeviceValues = _sourceParameterDefinition.GetNormalizedParameterElementValuesByElementIndex(SourceLogicalFirmwareMetadata.Instantiation, SourceDeviceValues);
            // When the target array shrank, source elements past its end are dropped.
            if (SourceDefinition.ElementCount > TargetDefinition.ElementCount)
            {
                sourceDeviceValues = sourceDeviceValues?.Where(x => x.Key < TargetDefinition.ElementCount).AsDictionary();
            }

            // Simulated factory settings, when present, stand for what the target ships with;
            // otherwise the firmware defaults do.
            var useFirmwareSupplyValues = simulatedTargetFactorySettings ?? targetFirmwareDefaults;
            var useFactorySettings = simulatedTargetFactorySettings != null;

            // With 4 source values, 4 source elements and 6 target elements this gives 4 + 2 = 6.
            // With no source values and a target grown from 4 to 6 it gives 4 + 2 = 6. With no
            // source values and no growth it gives 0.
            var numberOfElementsInTarget = (sourceDeviceValues?.Count ?? (SourceDefinition.ElementCount < TargetDefinition.ElementCount ? SourceDefinition.ElementCount : 0)) + Math.Max(0, TargetDefinition.ElementCount - SourceDefinition.ElementCount);
            _elementValuesForTargetVersion = new object[numberOfElementsInTarget];

            if (SourceDefinition.ElementCount < TargetDefinition.ElementCount)
            {
                // Parameter is array parameter and new property has more elements.
                // All of the array values will exist in the source, 
                // We need to get the elements beyond index Elements count from the target's firmware defaults and add those.
                var targetOverrides = useFirmwareSupplyValues.Where(kvp => kvp.Key >= SourceDefinition.ElementCount);
                // Any element taken from the supply values means the source bytes alone no longer
                // describe the target, so a direct save is ruled out.
                if (targetOverrides.Any())
                {
                    _isParameterEligibleForSaveOpcodes = false;
                }

                foreach (var targetOverride in targetOverrides)
                {
                    _elementValuesForTargetVersion[targetOverride.Key] = targetOverride.Value;
                }
            }

            // Returning here skips the defaults comparison, so
            // _doTargetValuesMatchFirmwareDefaults stays false and
            // PreferUpdatingFirmwareDefaultsToCopyingEntity is not changed.
            if (sourceDeviceValues == null)
            {
                // Nothing more to do here.
                // Device has default value everywhere.  
                return;
            }
            
            // If the source is an enum, we need to translate it to a specific value.
            var enumVal = SourceDefinition.DecodedType == ParameterType.Enumeration && !AreParameterDefinitionsIdentical;
            // Name-to-index maps are only loaded when translation is needed, that is for enums
            // whose definitions are not identical.
            IReadOnlyDictionary<string, int>? enumValsToIdsInSource = null;
            IReadOnlyDictionary<string, int>? enumValsToIdsInTarget = null;
            if ((SourceDefinition.DecodedType == ParameterType.Enumeration) & enumVal)
            {
                enumValsToIdsInSource = SourceDefinition.Properties.GetEnumerationValues();
                enumValsToIdsInTarget = TargetDefinition.Properties.GetEnumerationValues();
            }

            // Source device has a value for parameter in its device configuration.
            _doTargetValuesMatchFirmwareDefaults = SourceDefinition.ElementCount >= TargetDefinition.ElementCount;

            foreach (var sourceDeviceValue in sourceDeviceValues)
            {
                var sourceDeviceValueToUse = sourceDeviceValue.Value;
                // An element is preserved when the whole parameter is selected or any selected
                // range contains its index.
                var isElementIndexSelectedForPreservation = IsSelectedForPreservation || (_sourceElementRangesToPreserve?.Any(range => range.ContainsElementIndex(sourceDeviceValue.Key)) ?? false);
                if (enumVal)
                {
                    // Enum values are translated by name: the source index is mapped to its name
                    // and then to the target index for that name.
                    var sourceEnumIndex = Convert.ToInt32(sourceDeviceValueToUse, CultureInfo.InvariantCulture);
                    // Single throws if no source enumeration entry, or more than one, has this
                    // index.
                    var valueName = enumValsToIdsInSource.Single(x => x.Value == Convert.ToInt32(sourceDeviceValueToUse, CultureInfo.InvariantCulture)).Key;
                    // A missing name is fatal within the same LPI family when the target version
                    // is not older, or when the element is selected; otherwise the source index is
                    // kept.
                    if (!enumValsToIdsInTarget.TryGetValue(valueName, out var value))
                    {
                        _isParameterEligibleForSaveOpcodes = false;
                        if (SourceLogicalFirmwareMetadata.Definition.LogicalParameterInterfaceVersion.AreLpiVersionsTheSameFamily(TargetLogicalFirmwareMetadata.Definition.LogicalParameterInterfaceVersion)
                            && TargetLogicalFirmwareMetadata.Definition.LogicalParameterInterfaceVersion.CompareTo(SourceLogicalFirmwareMetadata.Definition.LogicalParameterInterfaceVersion) >= 0)
                        {
                            // This is an unacceptable break from prior versions.
                            Logger.Error($"Parameter {SourceContext.Name}::{SourceDefinition.Name}'s value {valueName} has an illegal breaking change, it is missing in the target LPI definition.");
                            throw new InvalidOperationException($"Parameter {SourceContext.Name}::{SourceDefinition.Name}'s value {valueName} has an illegal breaking change, it is missing in the target LPI definition.");
                        }

                        if (isElementIndexSelectedForPreservation)
                        {
                            Logger.Error($"Parameter {SourceContext.Name}::{SourceDefinition.Name}'s value {valueName} is missing in the target definition and can't be preserved.");
                            throw new InvalidOperationException($"Parameter {SourceContext.Name}::{SourceDefinition.Name}'s value {valueName} is missing in the target definition and can't be preserved.");
                        }
                    }
                    else if (value != sourceEnumIndex)
                    {
                        // A renumbered enum value keeps its meaning but changes the stored bytes,
                        // so a direct save is no longer possible.
                        _isParameterEligibleForSaveOpcodes = false;
                        sourceDeviceValueToUse = value;
                    }
                }

                // Every source index must have a ship value, because unselected elements fall back
                // to it.
                if (!useFirmwareSupplyValues.TryGetValue(sourceDeviceValue.Key, out var targetShipValue))
                {
                    Logger.Error($"Values were not available for element index {sourceDeviceValue.Key} for {TargetDefinition.Name}");
                    throw new InvalidOperationException($"Values were not available for element index {sourceDeviceValue.Key} for {TargetDefinition.Name}");
                }

                // The source value is written first; for unselected elements it is replaced below
                // if it differs from the ship value.
                _elementValuesForTargetVersion[sourceDeviceValue.Key] = sourceDeviceValueToUse;
                // With firmware defaults as the ship values, the comparison just below already
                // settles whether this element matches the defaults, so the later check is
                // skipped.
                var dontNeedToEvaluateTargetShipValuesIfNoElementSelected = false;
                if (!isElementIndexSelectedForPreservation)
                {
                    // Values count as equal if they round to the same fixed-point value or are
                    // equal by Equals.
                    var elementValuesAreEqualWhenAccountingForPrecision = GetAreElementValuesEqualWhenAccountingForPrecision(sourceDeviceValueToUse, targetShipValue);
                    var elementValuesAreEqualWhenAccountingForChangedEnumIndex = sourceDeviceValueToUse.Equals(targetShipValue);
                    dontNeedToEvaluateTargetShipValuesIfNoElementSelected = !useFactorySettings;
                    if (!elementValuesAreEqualWhenAccountingForPrecision &&
                        !elementValuesAreEqualWhenAccountingForChangedEnumIndex)
                    {
                        // Device value is different from Transfer/Factory Device value.  Going to ignore.
                        _elementValuesForTargetVersion[sourceDeviceValue.Key] = targetShipValue;
                        // An unselected element that differs from the ship value gets the ship
                        // value, so the target no longer holds the source bytes.
                        _isParameterEligibleForSaveOpcodes = false;
                        if (!useFactorySettings)
                        {
                            _doTargetValuesMatchFirmwareDefaults = false;
                        }
                    }
                }

                // Runs for selected elements and whenever factory settings are the ship values,
                // checking the final value against the firmware defaults.
                if (_doTargetValuesMatchFirmwareDefaults
                    && !dontNeedToEvaluateTargetShipValuesIfNoElementSelected)
                {
                    // For efficiency purposes, we are going to not examine whether this is true or not if selected elements are being updated or not.
                    // Target Overlay does not have a value, so the device must be equal to the target ship value or it won't be preserved.
                    if (!targetFirmwareDefaults.TryGetValue(sourceDeviceValue.Key, out var targetDefaultValue))
                    {
                        Logger.Error($"Firmware defaults were not available for element index {sourceDeviceValue.Key} for {TargetDefinition.Name}");
                        throw new InvalidOperationException($"Firmware defaults were not available for element index {sourceDeviceValue.Key} for {TargetDefinition.Name}");
                    }

                    // One element that differs from the defaults is enough to clear the flag for
                    // the whole parameter.
                    if (!GetAreElementValuesEqualWhenAccountingForPrecision(_elementValuesForTargetVersion[sourceDeviceValue.Key], targetDefaultValue) &&
                        !_elementValuesForTargetVersion[sourceDeviceValue.Key].Equals(targetDefaultValue))
                    {
                        _doTargetValuesMatchFirmwareDefaults = false;
                    }
                }
            }

            // When every final value equals the firmware defaults, updating to defaults is
            // preferred over copying the entity.
            PreferUpdatingFirmwareDefaultsToCopyingEntity = _doTargetValuesMatchFirmwareDefaults;
        }

        /// <summary>
        /// Compares two values as fixed-point numbers with the larger fractional bit count of the
        /// two definitions; returns false when precision is unknown or neither value is a double.
        /// </summary>
        private bool GetAreElementValuesEqualWhenAccountingForPrecision(object sourceValue, object targetValue)
        {
            if (TargetDefinition == null)
            {
                return false;
            }

            // The target's fractional bit count is used when present, otherwise the source's;
            // without either, precision comparison is not possible.
            var precision = TargetDefinition.Properties.FractionalBitCount ?? SourceDefinition.Properties.FractionalBitCount;
            if (precision == null)
            {
                return false;
            }

            if (!(sourceValue is double) && !(targetValue is double))
            {
                return false;
            }

            try
            {
                var sourceDouble = Convert.ToDouble(sourceValue, CultureInfo.InvariantCulture);
                var targetDouble = Convert.ToDouble(targetValue, CultureInfo.InvariantCulture);

                var maxPrecision = Math.Max(SourceDefinition.Properties.FractionalBitCount ?? 0,
                    TargetDefinition?.Properties?.FractionalBitCount ?? 0);
                // Both values are scaled by 2 to the power of the bit count and rounded: with 4
                // bits, 1.03*16 = 16.48 rounds to 16 and 1.0*16 = 16, so the values are equal.
                targetDouble *= 1 << maxPrecision;
                targetDouble = Math.Round(targetDouble, MidpointRounding.AwayFromZero);

                var directTarget = Math.Round(sourceDouble * (1 << maxPrecision), MidpointRounding.AwayFromZero);

                var valuesAreEqualWithPrecision = directTarget == targetDouble;

                return valuesAreEqualWithPrecision;
            }
            catch (InvalidCastException ex)
            {
                Logger.Warn($"Caught exception attempting to determine equality accounting for precision for {SourceContext.Name}::{SourceDefinition.Name} and its target ship value.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the target context holding the parameter's group: the one with the source
        /// context's Id if present, else the single AFS-backed candidate, else null.
        /// </summary>
        [CanBeNull]
        private ILogicalParameterContext? GetTargetDefinitionContextOrNullIfNotFound()
        {
            // Only AFS-backed contexts that contain the target group are considered.
            var suitableCandidateTargetContexts = TargetLogicalFirmwareMetadata.Definition.Contexts.Where(ctx => ctx.Groups.ContainsKey(TargetDefinition.ParameterGroup.Id) && ctx.AfsFile).ToList();
            if (suitableCandidateTargetContexts.Count == 0)
            {
                Logger.Info($"No persistent AFS-backed contexts were found in the target definition containing parameter {SourceDefinition.Name}");
                return null;
            }

            var targetDefinitionContext = suitableCandidateTargetContexts.FirstOrDefault(x => x.Id == SourceContext.Id);
            if (targetDefinitionContext == null)
            {
                // Falls back to another context only when exactly one candidate exists; with
                // several, the choice would be ambiguous and null is returned.
                if (suitableCandidateTargetContexts.Count == 1)
                {
                    targetDefinitionContext = suitableCandidateTargetContexts.Single();
                    Logger.Info($"The parameter {SourceContext.Name}::{SourceDefinition.Name} moved to {targetDefinitionContext.Name}::{TargetDefinition.Name} in group {TargetDefinition.ParameterGroup.Name}.");
                }
                else
                {
                    Logger.Info($"The target definition does not have the source context {SourceContext.Name} and a single suitable candidate context with group {TargetDefinition.ParameterGroup.Name} for parameter {TargetDefinition.Name} could not be identified.");
                }
            }

            return targetDefinitionContext;
        }
    }
}
