using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ICategorizedLogger = PRINOZO.Common.Logging.ICategorizedLogger;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    /// <summary>
    ///     Provides methods to generate the parameter metadata comprising the device update script, to be sent to a
    ///     development device as part of the Device Firmware Update (DFU) process.
    /// </summary>
    /// <remarks>
    ///     This generator makes logical parameter interface aware considerations to ensure the parameter migration script
    ///     considers manufacturer, user, and compliance functions and only preserves those specified by the fitting.
    ///     All other functions in persistent AFS files are returned to either target firmware default values, factory
    ///     settings or overriden values in the target image Hex file.
    /// </remarks>
    public class LogicalParameterInterfaceDifferenceMigrationScriptGenerator : IDeviceFirmwareUpdateMigrationScriptGenerator
    {
        #region Members

        /// <summary>
        /// Logger for gathering additional information/state while generating migration scripts.
        /// </summary>
        private readonly ICategorizedLogger _log;

        /// <summary>
        /// Holds a reference to logical parameter interface ADP context that was present
        /// on the source image prior to initiating this migration operation.
        /// </summary>
        private readonly ILogicalParameterDefinitionAndInstantiation _sourceImageMetadata;

        /// <summary>
        /// Holds a reference to logical parameter interface meta information
        /// that is present in the target image.
        /// </summary>
        private readonly ILogicalParameterDefinitionAndInstantiation _targetImageMetadata;

        /// <summary>
        /// Holds a reference to the set of parameter IDs whose values will be taken
        /// from the target image's default values.
        /// </summary>
        private readonly IReadOnlyCollection<ParameterIdentifier> _newTargetFirmwareParameterIdentifiers;

        /// <summary>
        /// Provides definition equivalency testing used in calculating the set of defunct parameters.
        /// </summary>
        private readonly ILogicalParameterEntityEquivalenceComparator _equivalenceComparator;

        /// <summary>
        /// Holds a reference to a preconfigured content object designed
        /// to facilitate component loosely coupled definition matching patterns.
        /// </summary>
        private readonly IParameterScriptElementFactory _scriptElementFactory;

        /// <summary>
        /// This is null-checked and stored, but not read by the generation code here.
        /// </summary>
        private readonly IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> _sourceDeviceAfsDirectory;

        /// <summary>
        /// Holds a reference to the internal ad-hoc parameter migration registrar
        /// that comprises the migration state description.
        /// </summary>
        private readonly IParameterMigrationRegistrar _migrationRegistrar;

        /// <summary>
        /// This is null unless injected. In that case a ManufacturerContextMigrationStrategy is
        /// built per call.
        /// </summary>
        private readonly IManufacturerContextMigrationStrategy _manufacturerContextMigrationStrategyOverride;

        #endregion

        private ILogicalFirmwareMetadata SourceDefinition
        {
            get { return _sourceImageMetadata.Definition; }
        }

        private ILogicalFirmwareMetadata TargetDefinition
        {
            get { return _targetImageMetadata.Definition; }
        }

        /// <summary>
        /// The target instantiation resolves parameter identifiers, element keys and definitions
        /// for all target-side lookups.
        /// </summary>
        private IElementDefinitionStorage TargetElementDefinitionStorage => _targetImageMetadata.Instantiation;

        /// <summary>
        ///     Creates a new instance for generating device update parameter scripts.
        /// </summary>
        /// <param name="sourceImageMetadata"></param>
        /// <param name="targetImageMetadata"></param>
        /// <param name="targetFirmwareVersion">
        ///     Holds a reference to the version pair corresponding to the target
        ///     image's firmware version.
        /// </param>
        /// <param name="scriptElementFactory"></param>
        /// <param name="newTargetFirmwareParameterIdentifiers">
        ///     The set of parameters identifiers that will be taken from the target
        ///     images default values.
        /// </param>
        /// <param name="sourceDeviceAfsDirectory"></param>
        /// <param name="log">Logger for gathering additional information/state while generating migration scripts</param>
        /// <param name="migrationRegistrarOverride">
        ///     Optional override for testing purposes only, otherwise a new
        ///     <see cref="ParameterMigrationRegistrar" /> instance is created.
        /// </param>
        /// <param name="manufacturerMigrationOverride">
        ///     Optional override for testing purposes only, otherwise a new
        ///     <see cref="ManufacturerContextMigrationStrategy" /> instance is created.
        /// </param>
        /// <param name="scriptLogDirectory"></param>
        /// <param name="scriptLogPrefix">Common script log file name prefix</param>
        /// <param name="directoryService"></param>
        public LogicalParameterInterfaceDifferenceMigrationScriptGenerator(
            ILogicalParameterDefinitionAndInstantiation sourceImageMetadata,
            ILogicalParameterDefinitionAndInstantiation targetImageMetadata,
            FirmwareVersion targetFirmwareVersion,
            IParameterScriptElementFactory scriptElementFactory,
            IReadOnlyCollection<ParameterIdentifier> newTargetFirmwareParameterIdentifiers,
            IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> sourceDeviceAfsDirectory,
            ICategorizedLogger log,
            IParameterMigrationRegistrar migrationRegistrarOverride = null,
            IManufacturerContextMigrationStrategy manufacturerMigrationOverride = null,
            string scriptLogDirectory = null,
            string scriptLogPrefix = null,
            IDirectoryService directoryService = null)
        {
            _sourceImageMetadata = sourceImageMetadata.ThrowIfNull("sourceImageMetadata");
            _targetImageMetadata = targetImageMetadata.ThrowIfNull("targetImageMetadata");
            // The target firmware version is only null-checked and not stored.
            targetFirmwareVersion.ThrowIfNull("targetFirmwareVersion");
            _log = log.ThrowIfNull("log");
            _newTargetFirmwareParameterIdentifiers = newTargetFirmwareParameterIdentifiers.ThrowIfNull("newTargetFirmwareParameterIdentifiers");
            _sourceDeviceAfsDirectory = sourceDeviceAfsDirectory.ThrowIfNull("sourceDeviceAfsDirectory");
            _scriptElementFactory = scriptElementFactory.ThrowIfNull("scriptElementFactory");

            // The registrar persists across calls, which is why it is cleared at the start of each
            // generation.
            _migrationRegistrar =
                migrationRegistrarOverride
                ?? new ParameterMigrationRegistrar(targetImageMetadata, log, scriptLogDirectory, scriptLogPrefix, directoryService);

            // The comparator judges equivalence against the target definition, using the source
            // image's LPI version.
            _equivalenceComparator = new LogicalParameterEntityEquivalenceComparator(TargetDefinition, _sourceImageMetadata.Definition.LogicalParameterInterfaceVersion, _log);
            _manufacturerContextMigrationStrategyOverride = manufacturerMigrationOverride;
        }

        /// <summary>
        ///     Creates a collection of parameter script elements needed to upgrade a development device.
        /// </summary>
        /// <param name="sourceInstrumentValues">
        ///     Holds a reference to a snapshot of instrument information obtained from a source instrument.
        /// </param>
        /// <param name="targetVirtualHearingAidFactorySettingsInstrumentValues">
        ///     Holds a collection of instrument information obtained from a target VHA (x)
        ///     built with that device type's factory settings loaded. This is needed because NVM areas must be initialized
        ///     to factory settings on the device in advance.  The values of the factory settings present on the device immediately
        ///     after a mass erase may or may not be representative of complete factory default coverage.
        ///     Parameter values retrieved first from the VHA will be considered more preferrable during the migration update than
        ///     those found in the target firmware's BOOTAPP hex file.
        /// </param>
        /// <param name="targetFirmwareDefaults">
        ///     Holds a collection of instrument information obtained from the BOOTAPP Hex File target firmware
        ///     that represents that the factory overrides as determined by the device vendor.
        ///     The values found in this are only used in the absence of other references.
        /// </param>
        /// <param name="sourceParametersToPreserve">
        ///     Holds a reference to the complete set of source parameters that are candidates for preservation.
        /// </param>
        /// <param name="targetValueOverrides">
        ///     Specifies a collection of instrument information that will take precedence over any equivalent values
        ///     found in the <paramref name="targetVirtualHearingAidFactorySettingsInstrumentValues" /> set,
        ///     the <paramref name="targetFirmwareDefaults" />, or the source parameters taken from the target image itself.
        /// </param>
        /// <example>
        ///     This can be used to allow migrating a device from release to BU where the current definition of patient name
        ///     needs to override the migration.
        /// </example>
        /// <returns>
        ///     A collection containing the parameter script elements grouped by their opcodes.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if any of the arguments <paramref name="sourceInstrumentValues" />,
        ///     <paramref name="targetVirtualHearingAidFactorySettingsInstrumentValues" />,
        ///     <paramref name="targetFirmwareDefaults" />, or <paramref name="sourceParametersToPreserve" /> are null references.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     Thrown if the major version of the MDA stored on the source device differs from the latest known version.
        /// </exception>
        public async Task<IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>>> GetParameterScriptForTargetFirmwareUpdateAsync(
            DigitalInstrumentValues sourceInstrumentValues,
            DigitalInstrumentValues targetVirtualHearingAidFactorySettingsInstrumentValues,
            DigitalInstrumentValues targetFirmwareDefaults,
            ILogicalEntityPreservationSet sourceParametersToPreserve,
            DigitalInstrumentValues targetValueOverrides = null)
        {
            _ = sourceInstrumentValues.ThrowIfNull("sourceInstrumentValues");
            _ = targetVirtualHearingAidFactorySettingsInstrumentValues.ThrowIfNull("targetVirtualHearingAidFactorySettingsInstrumentValues");
            _ = sourceParametersToPreserve.ThrowIfNull("sourceParametersToPreserve");
            _ = targetFirmwareDefaults.ThrowIfNull("targetFirmwareDefaults");

            // This stays null when no overrides are given. The preservation context receives that
            // null.
            Dictionary<ElementKey, List<(int, object[])>> targetFirmwareValueOverridesParameterMap = null;

            if (targetValueOverrides != null)
            {
                targetFirmwareValueOverridesParameterMap = GetParameterKeysAndValuesFromDigitalValues(targetValueOverrides, TargetElementDefinitionStorage);
            }

            var preservationContext = new LogicalParameterPreservationContext(
                _sourceImageMetadata,
                _targetImageMetadata,
                _equivalenceComparator,
                _scriptElementFactory,
                sourceParametersToPreserve,
                targetFirmwareValueOverridesParameterMap);

            // Ensure that no old migrations are left over from previous invocations.
            _migrationRegistrar.ClearMigrationRegistrar();

            IParameterScriptElement manufacturerMigrationScript = null;

            foreach (ILogicalParameterContext eachContext in SourceDefinition.Contexts)
            {
                // Only contexts that are both persistent and stored in AFS files survive the
                // update, so only they need migration.
                if (eachContext.IsPersistent == false
                    || eachContext.AfsFile == false)
                {
                    continue;
                }

                // This is null when the target image no longer defines the context. The candidate
                // receives that null.
                ILogicalParameterContext targetContext = TargetDefinition.Contexts.FirstOrDefault(ctx => ctx.Id == eachContext.Id);

                ILogicalEntityPreservationCandidate<ILogicalParameterContext> contextPreservationCandidate =
                    new LogicalParameterContextPreservationCandidate(
                        eachContext,
                        sourceInstrumentValues,
                        targetVirtualHearingAidFactorySettingsInstrumentValues,
                        targetFirmwareDefaults,
                        preservationContext,
                        _log,
                        targetContext);

                // The MDA context is flagged here, so its descendants are registered knowing they
                // belong to the manufacturer area.
                contextPreservationCandidate.RegisterSelfAndDescendentsForMigration(_migrationRegistrar, contextPreservationCandidate.Id == (int)AfsName.ManufacturerDataArea);

                if (contextPreservationCandidate.Id == (int)AfsName.ManufacturerDataArea)
                {
                    // We are at the MDA.

                    var sourceManufacturerContextDefinition = contextPreservationCandidate.SourceDefinition.Groups[(ushort)ZenrovioManufacturerDataAreaIndices.GroupIndex.Mda];

                    // First throws if the target image lacks the MDA context that the source has.
                    var targetManufacturerContextDefinition = TargetDefinition.Contexts
                        .First(ctx => ctx.Id == eachContext.Id)
                        .Groups[(ushort)ZenrovioManufacturerDataAreaIndices.GroupIndex.Mda];

                    var preservationContextCandidate = new LogicalParameterGroupPreservationCandidate(
                        sourceManufacturerContextDefinition,
                        contextPreservationCandidate,
                        sourceInstrumentValues, targetVirtualHearingAidFactorySettingsInstrumentValues, targetFirmwareDefaults,
                        preservationContext,
                        _log,
                        targetManufacturerContextDefinition);

                    DigitalInstrumentValues sourceManufacturerValues = GetManufacturerParametersIfInMda(sourceInstrumentValues,
                        _sourceImageMetadata.Instantiation,
                        sourceManufacturerContextDefinition.Index,
                        contextPreservationCandidate.SourceDefinition.Index);

                    // The major MDA version comes from the source device's own values. A mismatch
                    // with the known default major version stops the DFU before any script is
                    // produced.
                    int mdaSoftwareVersionMajorOnDevice = (int)sourceManufacturerValues[Mda.VersionMajor];

                    int mdaSwVersionMajorFromSitePackage = (int)MdaDefaults.Common.VersionMajor;

                    if (mdaSoftwareVersionMajorOnDevice != mdaSwVersionMajorFromSitePackage)
                    {
                        _log.Error($"There is a mismatch between the major versions of the MDA stored on the device (MDA Major {mdaSoftwareVersionMajorOnDevice}) and the latest known version (MDA Major {mdaSwVersionMajorFromSitePackage}). The MDA needs to be updated on the source device first.");
                        throw new InvalidOperationException($"MDA major versions mismatch between the source device version {mdaSoftwareVersionMajorOnDevice} and the latest known version {mdaSwVersionMajorFromSitePackage}. The source MDA must be upgraded to perform a DFU using the fitting service.");
                    }

                    // This stays empty when there are no overrides, so the manufacturer strategy
                    // then sees no requested MDA changes.
                    DigitalInstrumentValues targetManufacturerValues = new DigitalInstrumentValues();

                    if (targetValueOverrides != null)
                    {
                        // this is only what we want to set, not the current state of the device.
                        targetManufacturerValues = GetManufacturerParametersIfInMda(targetValueOverrides,
                            _targetImageMetadata.Instantiation,
                            preservationContextCandidate.TargetDefinition.Index,
                            contextPreservationCandidate.TargetDefinition.Index);
                    }

                    // VHA factory MDA values are read with the target indices, because the VHA was
                    // built from the target image.
                    DigitalInstrumentValues targetVhaManufacturerValues = GetManufacturerParametersIfInMda(targetVirtualHearingAidFactorySettingsInstrumentValues,
                        _targetImageMetadata.Instantiation,
                        preservationContextCandidate.TargetDefinition.Index,
                        contextPreservationCandidate.TargetDefinition.Index);

                    // The injected strategy replaces the default one, which is built per call from
                    // this call's MDA values.
                    IManufacturerContextMigrationStrategy mdaContextMigrationStrategy = _manufacturerContextMigrationStrategyOverride
                        ?? new ManufacturerContextMigrationStrategy(preservationContext, _equivalenceComparator, preservationContextCandidate, _migrationRegistrar, _log, sourceManufacturerValues, targetManufacturerValues, targetVhaManufacturerValues);

                    // Only one MDA script element is kept. If a later context also had the MDA id,
                    // it would replace this one.
                    manufacturerMigrationScript = await mdaContextMigrationStrategy.CreateScriptElementsForManufacturerDataAreaAsync(sourceManufacturerValues).ConfigureAwait(continueOnCapturedContext: false);

                    if (manufacturerMigrationScript != null)
                    {
                        _log.Info($"Created parameter script element of opcode {manufacturerMigrationScript.Opcode} to save or update the MDA.");
                    }
                }
            }

            // Now invoke migration on the immutable target image.
            ILogicalParameterContext compliance = TargetDefinition.Contexts.First(x => x.Id == (int)AfsName.ManufacturerDataArea);
            int complianceIndex = compliance.Groups[(ushort)ZenrovioManufacturerDataAreaIndices.GroupIndex.Mda].Index;

            if (targetValueOverrides != null)
            {
                DigitalInstrumentValues complianceValueOverrides = GetManufacturerParametersIfInMda(targetValueOverrides, _targetImageMetadata.Instantiation, (ushort)complianceIndex, compliance.Index);
                // MDA overrides are removed here because they already went into the manufacturer
                // strategy. Leaving them would register the same MDA values twice.
                targetValueOverrides = targetValueOverrides.Except(complianceValueOverrides.Keys);
            }

            DigitalInstrumentValues complianceFactories = GetManufacturerParametersIfInMda(targetVirtualHearingAidFactorySettingsInstrumentValues,
                _targetImageMetadata.Instantiation,
                (ushort)complianceIndex,
                compliance.Index);

            // MDA factory values are likewise excluded from the generic update.
            targetVirtualHearingAidFactorySettingsInstrumentValues = targetVirtualHearingAidFactorySettingsInstrumentValues.Except(complianceFactories.Keys);

            // Only parameters new to the target firmware take their values from the VHA factory
            // set. All other values come from the preservation registration above.
            DigitalInstrumentValues newSetOfFirmwareParameterValues =
                targetVirtualHearingAidFactorySettingsInstrumentValues
                    .Intersect(_newTargetFirmwareParameterIdentifiers);

            if (targetValueOverrides != null)
            {
                // Overrides are added after the intersection, so they are written even for
                // parameters that are not new.
                newSetOfFirmwareParameterValues.AddRange(targetValueOverrides);
            }

            AddTargetImageParameterValueUpdatesToMigrationSet(newSetOfFirmwareParameterValues);

            IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>> generatedScriptElementsByOpcode =
                _migrationRegistrar.GenerateScriptElements(_scriptElementFactory);

            // The MDA script is appended to the list for its opcode, which is created if absent.
            // It therefore comes after the registrar's elements for that opcode.
            if (manufacturerMigrationScript != null)
            {
                if (!generatedScriptElementsByOpcode.TryGetValue(manufacturerMigrationScript.Opcode, out IList<IParameterScriptElement> manufacturerScriptElements))
                {
                    // The list starts with a capacity of 1 because only the MDA element goes into
                    // a newly created list.
                    generatedScriptElementsByOpcode[manufacturerMigrationScript.Opcode] = manufacturerScriptElements = new List<IParameterScriptElement>(1);
                }

                manufacturerScriptElements.Add(manufacturerMigrationScript);
            }

            return generatedScriptElementsByOpcode;
        }

        /// <summary>
        /// This returns the subset of the given values that lies in the MDA group of the given
        /// context, using that storage's element keys.
        /// </summary>
        private static DigitalInstrumentValues GetManufacturerParametersIfInMda(DigitalInstrumentValues sourceInstrumentValues,
            IElementDefinitionStorage elementDefinitionStorage,
            ushort mdaGroupIndex,
            ushort mdaContextIndex)
        {
            // This leaves at most one key per MDA parameter. Element indices below 2 leave only -1
            // and 0. A parameter's -1 key is kept when present. Its element 0 key is kept only
            // when no -1 key exists. For example, keys (-1,0,1) for one parameter reduce to just
            // the -1 key.
            var mdaElementKeys = elementDefinitionStorage.ElementToDefinitionMap.Keys
                .Where(x => x.ContextIndex == mdaContextIndex && x.GroupIndex == mdaGroupIndex && x.ElementIndex < 2)
                .ToList()
                .Where(x => x.ElementIndex == 0
                    ? !elementDefinitionStorage.ElementToDefinitionMap.ContainsKey(new ElementKey(x.ContextIndex, x.GroupIndex, x.ParameterIndex, -1))
                    : x.ElementIndex == -1
                )
                .ToList();

            var mdaParameterIdentifier = new List<ParameterIdentifier>(mdaElementKeys.Count);
            foreach (var eachKey in mdaElementKeys)
            {
                ParameterIdentifier eachId = default;
                // A key that has no identifier of its own falls back to the parameter-level key
                // with element index -1. A key that resolves neither way is dropped without error.
                if (elementDefinitionStorage.TryGetParameterIdentifier(eachKey, out eachId))
                {
                    mdaParameterIdentifier.Add(eachId);
                }
                else if (elementDefinitionStorage.TryGetParameterIdentifier(new ElementKey(eachKey.ContextIndex, eachKey.GroupIndex, eachKey.ParameterIndex, -1), out eachId))
                {
                    mdaParameterIdentifier.Add(eachId);
                }
            }
            // The result holds only the entries of the passed values whose identifiers belong to
            // the MDA group. It is empty when none match.
            return new DigitalInstrumentValues(sourceInstrumentValues.Intersect(mdaParameterIdentifier));
        }

        /// <summary>
        /// This converts override values into per-parameter runs of consecutive element values. The
        /// runs are keyed by the parameter-level key with element index -1.
        /// </summary>
        private Dictionary<ElementKey, List<(int, object[])>> GetParameterKeysAndValuesFromDigitalValues(
            DigitalInstrumentValues digitalValues,
            IElementDefinitionStorage elementDefinitionStorage)
        {
            var targetValueOverrideDefinitions = new List<IElementDefinition>(digitalValues.Count);
            foreach (KeyValuePair<ParameterIdentifier, object> eachPair in digitalValues)
            {
                // Every override must exist in the target definitions. An unknown identifier
                // aborts the whole script generation.
                if (!elementDefinitionStorage.TryGetDefinitionFor(eachPair.Key, out IElementDefinition eachDefinition))
                {
                    _log.Error($"Could not locate the target LPI definition for parameter ID key {eachPair.Key}.");
                    throw new KeyNotFoundException($"Could not locate the target LPI definition for parameter ID key {eachPair.Key}.");
                }
                targetValueOverrideDefinitions.Add(eachDefinition);
            }

            var result = new Dictionary<ElementKey, List<(int, object[])>>(targetValueOverrideDefinitions.Count);

            foreach (IElementDefinition eachDefinition in targetValueOverrideDefinitions)
            {
                var lookupKey = new ElementKey(eachDefinition.DefinitionKey.ContextIndex,
                    eachDefinition.DefinitionKey.GroupIndex,
                    eachDefinition.DefinitionKey.ParameterIndex,
                    -1);

                // Several overridden elements can belong to one parameter. The first one builds
                // the runs for all of that parameter's elements, and the rest are skipped.
                if (!result.ContainsKey(lookupKey))
                {
                    IReadOnlyDictionary<int, object> parameterElements = eachDefinition.GetNormalizedParameterElementValuesByElementIndex(elementDefinitionStorage, digitalValues);
                    // A parameter with no normalized element values gets no override entry.
                    if (parameterElements != null)
                    {
                        // This splits the parameter's element values into runs of consecutive
                        // element indices. Each run is paired with its start index. The runs
                        // follow the order in which the dictionary yields its keys. For example,
                        // keys 0,1,2,5,6 with values a..e give (0,[a,b,c]) and (5,[d,e]).
                        int candidateStartIdx = parameterElements.Keys.First();
                        int consecutiveStartIdx = parameterElements.Keys.First();
                        var targetValues = new List<object>(parameterElements.Count);
                        var parameterTargetOverrides = new List<(int, object[])>();

                        foreach (KeyValuePair<int, object> eachPair in parameterElements)
                        {
                            // candidateStartIdx holds the index expected next. Any other index
                            // closes the current run and starts a new one.
                            if (eachPair.Key != candidateStartIdx)
                            {
                                parameterTargetOverrides.Add((consecutiveStartIdx, targetValues.ToArray()));
                                targetValues = new List<object>(candidateStartIdx - consecutiveStartIdx);
                                candidateStartIdx = consecutiveStartIdx = eachPair.Key;
                            }

                            targetValues.Add(eachPair.Value);
                            candidateStartIdx++;
                        }

                        // The last run is never closed inside the loop, so it is added here.
                        parameterTargetOverrides.Add((consecutiveStartIdx, targetValues.ToArray()));
                        result.Add(lookupKey, parameterTargetOverrides);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This registers target values as consecutive element ranges per parameter. Definitions
        /// are resolved from the target storage unless they are supplied.
        /// </summary>
        private void AddTargetImageParameterValueUpdatesToMigrationSet(DigitalInstrumentValues targetImageValues,
            IReadOnlyCollection<IElementDefinition> elementDefinitions = null)
        {
            _ = targetImageValues.ThrowIfNull("targetImageValues");

            if (elementDefinitions == null)
            {
                var targetValueDefinitions = new List<IElementDefinition>(targetImageValues.Count);
                foreach (KeyValuePair<ParameterIdentifier, object> eachPair in targetImageValues)
                {
                    // Every value to be written must have a target definition. Otherwise the whole
                    // generation fails.
                    if (!TargetElementDefinitionStorage.TryGetDefinitionFor(eachPair.Key, out IElementDefinition eachDefinition))
                    {
                        _log.Error($"Could not locate the target LPI definition for parameter ID key {eachPair.Key}.");
                        throw new KeyNotFoundException($"Could not locate the target LPI definition for parameter ID key {eachPair.Key}.");
                    }
                    targetValueDefinitions.Add(eachDefinition);
                }
                elementDefinitions = targetValueDefinitions;
            }

            ParameterIdentifier paramId = default;

            foreach (IElementDefinition eachDefinition in elementDefinitions)
            {
                var lookupKey = new ElementKey(eachDefinition.DefinitionKey.ContextIndex,
                    eachDefinition.DefinitionKey.GroupIndex,
                    eachDefinition.DefinitionKey.ParameterIndex,
                    -1);

                // Both the parameter identifier and the logical parameter must resolve from the
                // parameter-level key. If either is missing, generation stops with
                // KeyNotFoundException.
                if (!TargetElementDefinitionStorage.TryGetParameterIdentifier(lookupKey, out paramId)
                    || !TargetElementDefinitionStorage.TryGetParameterDefinitionFor(lookupKey, out ILogicalParameter existingParameter))
                {
                    _log.Error($"Could not locate the target LPI parameter for definition key {eachDefinition.DefinitionKey}.");
                    throw new KeyNotFoundException($"Could not locate the target LPI parameter for definition key {eachDefinition.DefinitionKey}.");
                }
                IReadOnlyDictionary<int, object> allTargetParameterElementValues = eachDefinition.GetNormalizedParameterElementValuesByElementIndex(TargetElementDefinitionStorage, targetImageValues);

                // Definitions that yield no normalized values register nothing.
                if (allTargetParameterElementValues != null)
                {
                    var allElementIndices = allTargetParameterElementValues.Keys.ToList();
                    allElementIndices.Sort();

                    // These are the same runs as above, but taken from sorted indices.
                    // consecutiveCount is the length of the current run. For example, indices
                    // 0,1,2,5,6 register (start 0, count 3) when 5 is reached, and then (start 5,
                    // count 2) after the loop.
                    int candidateStart = allElementIndices.First();
                    int consecutiveInitialKey = -1;
                    int consecutiveCount = 1;

                    foreach (int eachIndex in allElementIndices.Skip(1))
                    {
                        // A gap exists when the next index is larger than the current run's start
                        // plus its length. Equal values continue the run.
                        if (eachIndex > candidateStart + consecutiveCount)
                        {
                            var keyForConsecutiveRange = new ElementKey(lookupKey.ContextIndex, lookupKey.GroupIndex, lookupKey.ParameterIndex, candidateStart);

                            AddTargetImageElementRangeValuesToParameterMigrationSet(keyForConsecutiveRange, consecutiveCount, allTargetParameterElementValues);

                            consecutiveInitialKey = candidateStart;

                            candidateStart = eachIndex;
                            consecutiveCount = 1;
                        }
                        else
                        {
                            consecutiveCount++;
                        }
                    }

                    // This flushes the final run. After a flush, candidateStart has moved past
                    // consecutiveInitialKey, so the pending run is still registered.
                    if (candidateStart != consecutiveInitialKey)
                    {
                        var keyForConsecutiveRange = new ElementKey(lookupKey.ContextIndex, lookupKey.GroupIndex, lookupKey.ParameterIndex, candidateStart);
                        AddTargetImageElementRangeValuesToParameterMigrationSet(keyForConsecutiveRange, consecutiveCount, allTargetParameterElementValues);
                    }
                }
            }
        }

        /// <summary>
        /// This registers a single run of count element values, starting at the key's element
        /// index, for a target-value update.
        /// </summary>
        private void AddTargetImageElementRangeValuesToParameterMigrationSet(ElementKey targetDefinitionInitialRangeKey,
            int count,
            IReadOnlyDictionary<int, object> allElementValuesOfParameter)
        {
            // The Math.Max call maps a parameter-level key with element index -1 to element 0.
            // This lets the run be read from the values indexed from 0. Every index in the range
            // must be present in the values, or the dictionary lookup throws.
            var consecutiveRangeOfValues = Enumerable
                .Range(Math.Max(0, targetDefinitionInitialRangeKey.ElementIndex), count)
                .Select(idx => allElementValuesOfParameter[idx])
                .ToArray();
            _migrationRegistrar.RegisterForTargetValueUpdate(in targetDefinitionInitialRangeKey, consecutiveRangeOfValues);
        }
    }
}
