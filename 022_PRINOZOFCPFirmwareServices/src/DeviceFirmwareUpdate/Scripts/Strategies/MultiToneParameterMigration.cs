/*
 * Converts indicator tone settings between composite MultiTone values and the native parameters
 * they are built from, during migration from a source device image to a target image.
 * GetMigratedTargetImageMultiTones expands the tone and cue-level tone of the ship settings and of
 * the source values into native parameters. For each native key it keeps the ship value, takes the
 * source value or merges element ranges, following the preservation set, and then rebuilds the
 * tones. When no provider is passed, each method falls back to a new
 * FrequencyAndLevelParameterProviderPiccolo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies
{
    public class MultiToneParameterMigration : IMultiToneParameterMigration
    {
        /// <summary>
        /// Java and maybe C# definitions for the parameter groups.
        /// We need to be able to use this to find cue level and
        /// multi tones in ship settings and use that instead
        /// of the non-settable source settings
        /// </summary>
        private const ushort IndicatorParametersGroupId = 39; // Java: IndicatorParameters

        /// <summary>
        /// Source metadata picks the indicator contexts, both here and in
        /// CreateMultiTonesFromNativeDigitalInstrumentValues. It also resolves each native key to
        /// the logical context and parameter that the preservation checks need.
        /// </summary>
        private readonly ILogicalParameterDefinitionAndInstantiation _sourceLogicalMetadata;
        /// <summary>
        /// Target metadata is read only to confirm that a context also carries the indicator group,
        /// and to find the target parameter definition for element-range merges.
        /// </summary>
        private readonly ILogicalParameterDefinitionAndInstantiation _targetLogicalMetadata;
        /// <summary>
        /// Used only by passing it to MigrationHelpers during element-range merges.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        public MultiToneParameterMigration(
            ILogicalParameterDefinitionAndInstantiation sourceDeviceLogicalMetadata,
            ILogicalParameterDefinitionAndInstantiation targetLogicalMetadata,
            ICategorizedLogger logger
            )
        {
            _sourceLogicalMetadata = sourceDeviceLogicalMetadata.ThrowIfNull(nameof(sourceDeviceLogicalMetadata));
            _targetLogicalMetadata = targetLogicalMetadata.ThrowIfNull(nameof(targetLogicalMetadata));
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <summary>
        /// MultiTones on the source device are not settable, and the model used for migrations shares anything it can
        /// with the source device. So, this method takes the models from a <see cref="ISourceDeviceDevelopmentFirmwareMigrator.GetShipAndPreservedSettings"/>
        /// and the source device's settings.  Then, for each context on the source that has an <see cref="IndicatorParametersGroupId"/>
        /// group, we look for the multiTone values in the ship settings (which are settable because they are absent from the source).  The result
        /// is for multi-tone parameters on the source, any multi-tone value that can be set will be set and any that cannot be set will retain
        /// the migrated value.
        /// </summary>
        /// <param name="sourceValues"></param>
        /// <param name="targetShipSettings"></param>
        /// <param name="preservationset"></param>
        /// <param name="frequencyAndLevelParameterProviderOverride"></param>
        /// <returns></returns>
        public DigitalInstrumentValues GetMigratedTargetImageMultiTones(
            DigitalInstrumentValues sourceValues,
            DigitalInstrumentValues targetShipSettings,
            ILogicalEntityPreservationSet preservationset,
            IFrequencyAndLevelParameterProvider frequencyAndLevelParameterProviderOverride = null
            )
        {
            //Default to FrequencyAndLevelParameterProviderPiccolo
            if (frequencyAndLevelParameterProviderOverride == null)
                frequencyAndLevelParameterProviderOverride = new FrequencyAndLevelParameterProviderPiccolo();

            // A source context qualifies only if it has the indicator group and the target has a
            // context with the same Id that has the group too. When no target context matches, the
            // null-conditional chain yields null, and the == true test turns that into false.
            var contextsWithMultiTonesOnSource = _sourceLogicalMetadata.Definition.Contexts
                .Where(sourceContext =>
                {
                    return sourceContext.Groups.ContainsKey(IndicatorParametersGroupId) &&
                           _targetLogicalMetadata.Definition.Contexts
                               .FirstOrDefault(targetContext => targetContext.Id == sourceContext.Id)?.Groups
                               ?.ContainsKey(IndicatorParametersGroupId) == true;
                })
                .ToList();

            // Starts empty and collects the ship-setting native values. These are the defaults,
            // and its keys drive the preservation loop below.
            var multiToneKeys = new DigitalInstrumentValues();
            // Holds every non-MultiTone source value plus the native expansion of the source
            // tones. This lets any native key be looked up on the source side when a context or
            // group is preserved.
            var multTonesWithCueLevelIncluded = new DigitalInstrumentValues(sourceValues.Where(x=>!(x.Value is MultiTone)));

            // calculate the pairs of values for each context
            foreach (var contextWithMultiTones in contextsWithMultiTonesOnSource)
            {
                var indicatorGroup = contextWithMultiTones.Groups[IndicatorParametersGroupId];

                // ship setting tone and target tone with cue level
                var shipValuesPairWithCueLevel = GetAllNativeParametersUsedByMultiTone(
                    new ParameterIdentifier(contextWithMultiTones.Name, FrequencyAndLevelParameterProviderSsi.MultiToneParameterSuffix),
                    targetShipSettings,
                    frequencyAndLevelParameterProviderOverride);

                // Each of the four expansions reads the named tone from the given values by key.
                // So the ship settings and the source values both need the MultiTone and the
                // cue-level tone of every qualifying context.
                var shipValuesPairWithCueLevelInclusive = GetAllNativeParametersUsedByMultiTone(
                    new ParameterIdentifier(contextWithMultiTones.Name, FrequencyAndLevelParameterProviderSsi.CueLevelToneSuffix),
                    targetShipSettings,
                    frequencyAndLevelParameterProviderOverride);

                // source value pair with cue level
                var sourceValuesPairWithCueLevel = GetAllNativeParametersUsedByMultiTone(
                    new ParameterIdentifier(contextWithMultiTones.Name, FrequencyAndLevelParameterProviderSsi.MultiToneParameterSuffix),
                    sourceValues,
                    frequencyAndLevelParameterProviderOverride);

                var sourceValuesPairWithCueLevelInclusive = GetAllNativeParametersUsedByMultiTone(
                    new ParameterIdentifier(contextWithMultiTones.Name, FrequencyAndLevelParameterProviderSsi.CueLevelToneSuffix),
                    sourceValues, frequencyAndLevelParameterProviderOverride);

                multiToneKeys.AddRange(shipValuesPairWithCueLevel);
                multiToneKeys.AddRange(shipValuesPairWithCueLevelInclusive);
                multTonesWithCueLevelIncluded.AddRange(sourceValuesPairWithCueLevel);
                multTonesWithCueLevelIncluded.AddRange(sourceValuesPairWithCueLevelInclusive);
            }

            //Only preserve shipsettings and migrated target if multtone values exist.
            foreach (var id in multiToneKeys.Keys)
            {
                // Keys are resolved through the source metadata. A key with no element keys or
                // logical definition there raises ArgumentException, which aborts the whole
                // migration.
                var contextAndParameter = GetLogicalContextAndParameterFromIdentifier(id, _sourceLogicalMetadata);

                // Preserving the whole context, or the group of this parameter, replaces the ship
                // value with the source value outright; continue skips the element-range check.
                if (preservationset.GetIsContextSelectedForPreservation(contextAndParameter.context) ||
                    preservationset.GetIsGroupSelectedForPreservation(contextAndParameter.context, contextAndParameter.parameter.ParameterGroup))
                {
                    multiToneKeys[id] = multTonesWithCueLevelIncluded[id];
                    continue;
                }

                // When only some elements are preserved, the ranges are merged. A key matched by
                // none of these checks keeps its ship value.
                if (preservationset.TryGetParameterElementRangesSelectedForPreservation(contextAndParameter.context, contextAndParameter.parameter, out var elementRanges))
                {
                    // The same key is also resolved against the target metadata, so the helper
                    // receives both logical parameter definitions along with the source values,
                    // the ship values and the element ranges.
                    var targetContextAndParameter = GetLogicalContextAndParameterFromIdentifier(id, _targetLogicalMetadata);

                    var preservedArray = MigrationHelpers.GetTargetParameterValueWithPreservedSourceElements(
                        multTonesWithCueLevelIncluded,
                        multiToneKeys,
                        id,
                        elementRanges,
                        contextAndParameter.parameter,
                        targetContextAndParameter.parameter, _logger);

                    // The pairs returned by the helper are added into the ship-based set, which is
                    // the set that gets rebuilt into tones.
                    multiToneKeys.AddRange(preservedArray);
                }
            }

            // The result holds only rebuilt tone values keyed by the MultiTone and cue-level
            // suffixes, not the native parameters they came from.
            return CreateMultiTonesFromNativeDigitalInstrumentValues(multiToneKeys, frequencyAndLevelParameterProviderOverride);
        }

        /// <summary>
        /// Builds one tone value per level parameter found in the native values. The kind of level
        /// parameter chooses the translator, and the result is stored under its context with the
        /// matching tone suffix.
        /// </summary>
        public DigitalInstrumentValues CreateMultiTonesFromNativeDigitalInstrumentValues(
            DigitalInstrumentValues nativeInstrumentValues,
            IFrequencyAndLevelParameterProvider frequencyAndLevelParameterProviderOverride = null)
        {
            //Default to FrequencyAndLevelParameterProviderPiccolo
            if (frequencyAndLevelParameterProviderOverride == null)
                frequencyAndLevelParameterProviderOverride = new FrequencyAndLevelParameterProviderPiccolo();

            var multiTones = new DigitalInstrumentValues();

            // Indicator context names are always taken from the source metadata, whatever values
            // are passed in.
            var indicatorContexts = _sourceLogicalMetadata.Definition.Contexts.Where(x =>
                x.Groups.ContainsKey(IndicatorParametersGroupId)).ToHashSet(x => x.Name);
            
            // A key qualifies when its name ends in Level, case-insensitively, and its context is
            // an indicator context other than the tone channel index context. For example,
            // ToneLevel and CueLevel in an indicator context both pass.
            var possibleMultiTones = nativeInstrumentValues.Where(pi =>
            {   
                 //Must be an indicator channel and a tone level parameter
                if (pi.Key.Name.EndsWith("Level", StringComparison.OrdinalIgnoreCase) && indicatorContexts.Contains(pi.Key.Context))
                {
                    // Tone Channel Index excluded as it's not a part of a MultiTone
                    return !pi.Key.Context.Equals(frequencyAndLevelParameterProviderOverride.ToneChannelIndexParameterIdentifier.Context, StringComparison.OrdinalIgnoreCase);
                }

                return false;
            }).Select(x=>x.Key);


            // The Where filter is lazy and runs as this loop enumerates it. Level identifiers that
            // the provider classes as pre-cue or post-cue are then skipped.
            foreach(var parameterId in possibleMultiTones)
            {
                // Custom indicators may contain PreCue and PostCue parameter names.
                if(!frequencyAndLevelParameterProviderOverride.IsPreCueOrPostCueParameterIdentifier(parameterId))
                {
                    ParameterRenamingTranslator<MultiTone> translator = null;
                    ParameterIdentifier outputParameter;
                    MultiTone multiToneValue;

                    // Tone level keys get a MultiToneTranslator built from the context's tone,
                    // frequency index and tone count identifiers. Every other remaining Level key
                    // is treated as a cue level.
                    if (frequencyAndLevelParameterProviderOverride.IsToneLevelParameter(parameterId))
                    {
                        var contextOrMemoryBlock = frequencyAndLevelParameterProviderOverride.GetContextOrMemoryBlock(parameterId);
                        var frequencyIndexIdentifier = frequencyAndLevelParameterProviderOverride.GetFrequencyIndexParameterIdentifier(contextOrMemoryBlock);
                        var toneCountIdentifier = frequencyAndLevelParameterProviderOverride.GetToneCountParameterIdentifier(contextOrMemoryBlock);

                        translator = new MultiToneTranslator(
                            frequencyAndLevelParameterProviderOverride.GetToneParameterIdentifier(contextOrMemoryBlock),
                            parameterId,
                            frequencyIndexIdentifier,
                            toneCountIdentifier,
                            frequencyAndLevelParameterProviderOverride);

                        outputParameter = new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.MultiToneParameterSuffix);
                    }
                    else
                    {
                        var contextOrMemoryBlock = frequencyAndLevelParameterProviderOverride.GetContextOrMemoryBlock(parameterId);
                        translator = new CueLevelMultiToneTranslator(
                            frequencyAndLevelParameterProviderOverride.GetCueLevelParameterIdentifier(contextOrMemoryBlock),
                            parameterId,
                            frequencyAndLevelParameterProviderOverride);

                        outputParameter = new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.CueLevelToneSuffix);
                    }
                    // Deserialize receives the whole native set rather than only the single level
                    // value.
                    multiToneValue = translator.Deserialize(nativeInstrumentValues);

                    multiTones[outputParameter] = multiToneValue;
                }
            }

            return multiTones;
        }

        /// <summary>
        /// Expands every MultiTone-typed value into native parameters. It returns them together
        /// with the list of consumed MultiTone keys, in the order those keys appear in values.
        /// </summary>
        public (DigitalInstrumentValues, IReadOnlyCollection<ParameterIdentifier>)
            GetNativeDigitalInstrumentValuesFromMultiTones(DigitalInstrumentValues values, IFrequencyAndLevelParameterProvider frequencyAndLevelParameterProviderOverride = null)
        {
            _ = FrequencyAndLevelParameterProviderSsi.ToneIndexParameterSuffix;

            //Default to FrequencyAndLevelParameterProviderPiccolo
            if (frequencyAndLevelParameterProviderOverride == null)
                frequencyAndLevelParameterProviderOverride = new FrequencyAndLevelParameterProviderPiccolo();

            var multiTones = values.Where(x => x.Value is MultiTone).ToList();
            var targetImage = new DigitalInstrumentValues();

            // Each key's name must equal the MultiTone or cue-level suffix, or
            // GetAllNativeParametersUsedByMultiTone throws ArgumentException. Companion values are
            // read from the full input.
            foreach (var multiTone in multiTones)
                targetImage.AddRange(GetAllNativeParametersUsedByMultiTone(multiTone.Key, values, frequencyAndLevelParameterProviderOverride));

            var consumed = new List<ParameterIdentifier>(multiTones.Count);
            foreach (var tone in multiTones)
            {
                targetImage.Remove(tone);
                consumed.Add(tone.Key);
            }

            return (targetImage, consumed);
        }

        /// <summary>
        /// Expands one tone value into native parameters. The identifier's name picks the
        /// translator, Serialize turns the stored MultiTone into native values, and the
        /// translator's additional parameters are copied from allValues into the same result.
        /// </summary>
        private static DigitalInstrumentValues GetAllNativeParametersUsedByMultiTone(ParameterIdentifier multiToneId,
            DigitalInstrumentValues allValues, IFrequencyAndLevelParameterProvider frequencyAndLevelParameterProviderOverride = null)
        {
            //Default to FrequencyAndLevelParameterProviderPiccolo
            if (frequencyAndLevelParameterProviderOverride == null)
                frequencyAndLevelParameterProviderOverride = new FrequencyAndLevelParameterProviderPiccolo();

            // Both checks need an exact, case-insensitive match of the whole name with a suffix,
            // so a name that only ends in a suffix matches neither.
            var isCueLevel = multiToneId.Name.Equals(FrequencyAndLevelParameterProviderSsi.CueLevelToneSuffix, StringComparison.OrdinalIgnoreCase);
            var isMultiTone = multiToneId.Name.Equals(FrequencyAndLevelParameterProviderSsi.MultiToneParameterSuffix, StringComparison.OrdinalIgnoreCase);

            // Matching neither suffix means the key is not a tone. Matching both could only happen
            // if the two suffixes were equal ignoring case.
            if (!isCueLevel && !isMultiTone)
                throw new ArgumentException($"{multiToneId} is not a MultiTone parameter", nameof(multiToneId));
            else if (isCueLevel && isMultiTone)
                throw new ArgumentException($"{multiToneId} has an unknown parameter name format and matched the cue level and tone level checks.", nameof(multiToneId));

            ParameterRenamingTranslator<MultiTone> translator = null;

            if (isCueLevel)
            {
                // The level parameter is named literally, CueLevel here and ToneLevel in the other
                // branch, in the tone's context, rather than taken from the provider.
                translator = new CueLevelMultiToneTranslator(
                    frequencyAndLevelParameterProviderOverride.GetCueLevelParameterIdentifier(multiToneId.Context),
                    new ParameterIdentifier(multiToneId.Context, "CueLevel"),
                    frequencyAndLevelParameterProviderOverride);
            }
            else
            {
                translator = new MultiToneTranslator(
                    frequencyAndLevelParameterProviderOverride.GetToneParameterIdentifier(multiToneId.Context),
                    new ParameterIdentifier(multiToneId.Context, "ToneLevel"),
                    frequencyAndLevelParameterProviderOverride.GetFrequencyIndexParameterIdentifier(multiToneId.Context),
                    frequencyAndLevelParameterProviderOverride.GetToneCountParameterIdentifier(multiToneId.Context),
                    frequencyAndLevelParameterProviderOverride);
            }

            var multiToneValue = allValues[multiToneId] as MultiTone;
            var nativeValues = translator.Serialize(multiToneValue, allValues);
            // Each identifier the translator lists is read from allValues by key, so those values
            // must be present alongside the tone.
            var additionalParameterValuePairs = new DigitalInstrumentValues(translator.AdditionalParametersNeededForTranslation
                .Select(x => new KeyValuePair<ParameterIdentifier, object>(x, allValues[x])));

            nativeValues.AddRange(additionalParameterValuePairs);
            return nativeValues;
        }

        /// <summary>
        /// Maps a native identifier to its logical context and parameter. It takes the first
        /// element key, drops the element index, looks up the parameter definition, and then finds
        /// the context with that index.
        /// </summary>
        private static (ILogicalParameterContext context, ILogicalParameter parameter) GetLogicalContextAndParameterFromIdentifier(
            ParameterIdentifier identifier, ILogicalParameterDefinitionAndInstantiation definitionStorage)
        {
            var keys = definitionStorage.Instantiation.GetElementKeys(identifier);
            // A null or empty key list raises ArgumentException, as does a missing definition
            // below.
            if (keys == null || keys.Length == 0)
                throw new ArgumentException($"Could not find element definition keys for {identifier}");

            var searchKey = keys.First();
            // An element index of -1 addresses the parameter as a whole. So key (2, 1, 5, 3)
            // becomes (2, 1, 5, -1), and every element of an array parameter resolves to the same
            // definition.
            if (searchKey.ElementIndex != -1)
                searchKey = new global::PRINOZO.Common.Parameters.MemoryModel.Entity.ElementKey(searchKey.ContextIndex, searchKey.GroupIndex, searchKey.ParameterIndex, -1);

            if (!definitionStorage.Instantiation.TryGetParameterDefinitionFor(searchKey, out var logicalParameter))
                throw new ArgumentException($"Could not find logical definition from key {searchKey} for parameter identifier {identifier}.");

            // Single throws InvalidOperationException unless exactly one context has the key's
            // context index.
            var context = definitionStorage.Definition.Contexts.Single(x => x.Index == searchKey.ContextIndex);
            return (context, logicalParameter);
        }
    }
}
