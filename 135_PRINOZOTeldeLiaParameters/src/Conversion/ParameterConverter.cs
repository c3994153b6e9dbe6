/*
 * Converts grouped firmware parameters, and legacy MDA name/value strings, into
 * DigitalInstrumentValues keyed by resolved parameter identifiers. The firmware paths first run
 * the transformation rules over a ParameterTransformationContext. They then expand each firmware
 * key through firmware metadata and convert its value. Next they populate the result through the
 * name and conflict resolvers, apply the MDA fix plugins and finally pass everything through the
 * discovered renaming translators. The legacy MDA path maps names through a per-identity
 * legacy-to-latest map instead of the transformations, and it does not rename. A legacy name map
 * covering every MDA parameter is built lazily and shared by all firmware conversions on this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea;
using PRINOZO.TeldeLia.Parameters.Conversion.ManufacturerDataArea.Fixes;
using PRINOZO.TeldeLia.Parameters.Conversion.NameResolvers;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

namespace PRINOZO.TeldeLia.Parameters.Conversion
{
   /// <inheritdoc />
   public class ParameterConverter : IParameterConverter
   {
      private readonly ICategorizedLogger _logger;
      private readonly IParameterNameResolver _nameResolver;
      private readonly IMdaParameterMapProvider _mdaMapProvider;
      private readonly IParameterNameConflictResolver _conflictResolver;
      private readonly IFirmwareMetadataProvider _firmwareMetadataProvider;
      private readonly ComponentFactory<MdaParameterConversionFixContext> _mdaConversionFixFactory;
      private readonly TransformationRuleCollectionBase<ILogicalParameterTransformRule, ParameterTransformationContext> _transformationRuleCollection;
      private readonly ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> _translatorDiscovery;

      /// <summary>
      /// Preload name map to avoid calculating multiple times
      /// </summary>
      private IDictionary<string, MdaParameterEntity> _legacyMdaNameMap;
      /// <summary>
      /// The map is built on first access from every parameter the MDA provider lists, then cached
      /// for the lifetime of this converter. Later conversions therefore reuse it and never see a
      /// rebuilt map.
      /// </summary>
      private IDictionary<string, MdaParameterEntity> LegacyMdaNameMap => _legacyMdaNameMap ??
                                                                          (_legacyMdaNameMap = _mdaMapProvider.CreateLegacyToLatestNameMap(_mdaMapProvider.AllParameters));

      /// <summary>
      /// Initializes a new instance of the <see cref="ParameterConverter"/> class.
      /// </summary>
      /// <param name="mdaMapProvider">MDA parameter map provider, used for providing default metadata.</param>
      /// <param name="firmwareMetadataProvider">Firmware metadata provider represents the firmware's underlying metadata.</param>
      /// <param name="transformationRuleCollection">Rules to transform firmware data into DORMEREX parameters.</param>
      /// <param name="logger">Logger for service implementationss.</param>
      /// <param name="nameResolver">The name resolver that will be used to resolve converted parameter names.</param>
      /// <param name="conflictResolver">The conflict resolver that will be used to resolve naming conflicts caused by conversion.</param>
      /// <param name="mdaConversionFixFactory">Factory to create plugins that will be used to provide special fixes for MDA.</param>
      /// <param name="translatorDiscovery">Discovery mechanism to receive translators that will map parameters from MDA to latest naming schema.</param>
      public ParameterConverter(IMdaParameterMapProvider mdaMapProvider, IFirmwareMetadataProvider firmwareMetadataProvider,
         TransformationRuleCollectionBase<ILogicalParameterTransformRule, ParameterTransformationContext> transformationRuleCollection,
         ICategorizedLogger logger = null, IParameterNameResolver nameResolver = null, IParameterNameConflictResolver conflictResolver = null,
         ComponentFactory<MdaParameterConversionFixContext> mdaConversionFixFactory = null,
         ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> translatorDiscovery = null)
      {
         // Only these three dependencies are required and go through ThrowIfNull; every later
         // dependency is optional and falls back to a default.
         _mdaMapProvider = mdaMapProvider.ThrowIfNull(nameof(mdaMapProvider));
         _firmwareMetadataProvider = firmwareMetadataProvider.ThrowIfNull(nameof(firmwareMetadataProvider));
         _transformationRuleCollection = transformationRuleCollection.ThrowIfNull(nameof(transformationRuleCollection));

         _logger = logger ?? Logger.Common().BindCategory(this);
         _nameResolver = nameResolver ?? DefaultParameterNameResolver.Common;
         // The default fix factory is constructed with a null argument. ApplyMdaFixes still asks
         // it whether it supports each context before creating anything.
         _mdaConversionFixFactory = mdaConversionFixFactory ?? new MdaParameterConversionFixFactory(null);
         // By default, discovery starts from an empty set of translator factories.
         _translatorDiscovery = translatorDiscovery ?? new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(Enumerable.Empty<ParameterRenamingTranslatorFactory>(), null);
         // The default conflict resolver combines the dual-image resolver and the fully qualified
         // resolver, with the dual-image one listed first.
         _conflictResolver = conflictResolver ??
                             new CompositeParameterNameConflictResolver(
                                new DualImageParameterNameConflictResolver(nameResolver),
                                FullyQualifiedParameterNameConflictResolver.Common);
      }

      /// <inheritdoc />
      public IReadOnlyList<int> GetSupportedPresetIndices(FirmwareConfigurationVersion configurationVersion)
         => _firmwareMetadataProvider.GetFirmwareMetadata(configurationVersion, _logger).PresetIndices;

      /// <inheritdoc />
      public AnchoredInstrumentValues ConvertFirmwareParametersToAnchoredDormerexParameters(
         IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedFirmwareParameters,
         FirmwareConfigurationVersion configurationVersion)
         => new AnchoredInstrumentValues(
            ConvertFirmwareParametersToDigitalDormerexParameters(groupedFirmwareParameters, configurationVersion)
         );

      /// <inheritdoc />
      public DigitalInstrumentValues ConvertFirmwareParametersToDigitalDormerexParameters(
         IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedFirmwareParameters,
         FirmwareConfigurationVersion configurationVersion)
      {
         // No partial parameters are passed here. The legacy map lets the transformation rules
         // translate old MDA names.
         var transformationContext = new ParameterTransformationContext(configurationVersion, groupedFirmwareParameters, null, LegacyMdaNameMap);
         // The rules run before conversion because the next step reads
         // transformationContext.Memories rather than the caller's dictionary, so any changes the
         // rules make are what gets converted.
         _transformationRuleCollection.ApplyTo(transformationContext);

         var dormerexParameterData = ConvertFirmwareParameterValues(transformationContext.Memories, _firmwareMetadataProvider,
            configurationVersion, _nameResolver, _conflictResolver, _logger);

         // Fixes modify the converted values in place before renaming, so the translators see
         // fixed values and not raw ones.
         ApplyMdaFixes(dormerexParameterData, _mdaConversionFixFactory);
         return RenameParameters(dormerexParameterData, configurationVersion);
      }

      /// <inheritdoc />
      public DigitalInstrumentValues ConvertLegacyMdaParametersToLatestParameters(MdaIdentityType identityType,
         IDictionary<string, string> parameters)
      {
         // Unlike the cached LegacyMdaNameMap built over all parameters, this map covers only
         // parameters of the requested identity type. It is rebuilt on every call.
         var mdaParameters = _mdaMapProvider.GetParametersOfType(identityType);
         var legacyToLatestNameMap = _mdaMapProvider.CreateLegacyToLatestNameMap(mdaParameters);

         // Any incoming name missing from that map makes ConvertMdaParameterValues throw, so one
         // unknown name aborts the whole conversion.
         var latestFirmwareValuesDictionary = ConvertMdaParameterValues(identityType, parameters, legacyToLatestNameMap);
         var instrumentValues = new DigitalInstrumentValues(latestFirmwareValuesDictionary.Count);
         instrumentValues.PopulateFromParameterKeys(latestFirmwareValuesDictionary, _nameResolver, _conflictResolver, _logger);

         ApplyMdaFixes(instrumentValues, _mdaConversionFixFactory);
         return instrumentValues;
      }

      /// <inheritdoc/>
      public AnchoredInstrumentElementValues ConvertFirmwareParametersToAnchoredInstrumentElementValues(
         IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedFirmwareParameters,
         IDictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object>>>> groupedPartialParameters,
         FirmwareConfigurationVersion configurationVersion
         )
      {
         // Same as the digital path, but the partial (index-to-value) parameters also go through
         // the transformation rules.
         var transformationContext = new ParameterTransformationContext(configurationVersion, groupedFirmwareParameters, groupedPartialParameters, LegacyMdaNameMap);
         _transformationRuleCollection.ApplyTo(transformationContext);

         var dormerexParameterData = ConvertFirmwareParameterValuesToAnchoredInstrumentElementValues(transformationContext.Memories, transformationContext.PartialParameters,
            _firmwareMetadataProvider, configurationVersion, _nameResolver, _conflictResolver, _logger);
         // Only the anchored part is wrapped for fixes and renaming. The partial values from the
         // conversion bypass both and are copied across unchanged in the loop below.
         var dv = new DigitalInstrumentValues(dormerexParameterData.AnchoredInstrumentValues);
         ApplyMdaFixes(dv, _mdaConversionFixFactory);
         var renamed = RenameParameters(dv, configurationVersion);
         var elementValues = new AnchoredInstrumentElementValues();
         elementValues.AnchoredInstrumentValues.AddRange(new AnchoredInstrumentValues(renamed));
         foreach (var p in dormerexParameterData.PartialInstrumentValues)
         {
            elementValues.PartialInstrumentValues.Add(p.Key, p.Value);
         }
         return elementValues;

      }
      /// <inheritdoc/>
      public  AnchoredInstrumentElementValues ConvertFirmwareParametersToAnchoredInstrumentElementValues(DigitalInstrumentValues digitalValuesBeforeElementConversion, FirmwareConfigurationVersion configurationVersion)
      {
         // This overload expects values that have already been converted and fixed. It only
         // applies the renaming translators and leaves PartialInstrumentValues empty.
         var renamed = RenameParameters(digitalValuesBeforeElementConversion, configurationVersion);
         var elementValues = new AnchoredInstrumentElementValues();
         elementValues.AnchoredInstrumentValues.AddRange(new AnchoredInstrumentValues(renamed));
         return elementValues;
      }

      /// <summary>
      /// Splits the conversion into two parts. Whole-value parameters go through
      /// ConvertFirmwareParameterValues, while each partial parameter carries a dictionary of index
      /// to raw value. For a partial parameter, every entry is converted with the same metadata,
      /// and the resulting dictionary is stored under each expanded key.
      /// </summary>
      private AnchoredInstrumentElementValues ConvertFirmwareParameterValuesToAnchoredInstrumentElementValues(IDictionary<string, IEnumerable<KeyValuePair<string, object>>> memories,
         IDictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object>>>> partialParameters, IFirmwareMetadataProvider firmwareMetadataProvider,
         FirmwareConfigurationVersion configurationVersion, IParameterNameResolver nameResolver, IParameterNameConflictResolver conflictResolver, ICategorizedLogger logger)
      {

         var dormerexParameterData = ConvertFirmwareParameterValues(memories, _firmwareMetadataProvider, configurationVersion,
            _nameResolver, _conflictResolver, _logger);

         var latestFirmwareValuesDictionary = new Dictionary<ParameterKey, object>();
         // Metadata is looked up once and shared by every group in the partial conversion.
         FirmwareMetadata metadata = firmwareMetadataProvider.GetFirmwareMetadata(configurationVersion, logger);
         foreach (var groupedParameters in partialParameters)
         {
            var blockName = FirmwareMetadataBackedNameResolver.GetMetadataBlockName(metadata, groupedParameters.Key);
            foreach (var firmwareParameter in groupedParameters.Value)
            {
               // The key carries an empty first component, the block name found in metadata for
               // the group, and the firmware parameter name.
               var parameterKey = new ParameterKey(string.Empty, blockName, firmwareParameter.Key);
                  
               // Expansion can yield several keys for one firmware parameter. Only the first key
               // is used to choose the conversion type for each index.
               var expandedParameterKeys = FirmwareMetadataBackedNameResolver.ExpandParameterKey(metadata, parameterKey);
               IDictionary<int, object> convertedValue = new Dictionary<int, object>();
               foreach (var v in firmwareParameter.Value)
               {
                  convertedValue.Add(v.Key, ParameterValueConverter.ConvertParameterValue(metadata, expandedParameterKeys[0], v.Value));
               }

               // Add the parameter keys which we just found to the list of parameter keys.
               foreach (var expandedParameterKey in expandedParameterKeys)
               {
                  // This is a plain Dictionary.Add, so two partial parameters expanding to the
                  // same key throw ArgumentException. All the expanded keys share one
                  // convertedValue instance.
                  latestFirmwareValuesDictionary.Add(expandedParameterKey, convertedValue);
               }
            }
         }

         var instrumentValues = new DigitalInstrumentValues(latestFirmwareValuesDictionary.Count);
         instrumentValues.PopulateFromParameterKeys(latestFirmwareValuesDictionary, nameResolver, conflictResolver, logger);
         var elementValues = new AnchoredInstrumentElementValues();
         elementValues.AnchoredInstrumentValues.AddRange(new AnchoredInstrumentValues(dormerexParameterData));
         foreach (var p in instrumentValues)
         {
            // The cast expects PopulateFromParameterKeys to keep the per-index dictionaries built
            // above as the stored values.
            elementValues.PartialInstrumentValues.Add(p.Key, (IDictionary<int, object>)p.Value);
         }
         return elementValues;
      }

      /// <summary>
      /// Mutates instrumentValues in place through the context and returns early when the factory
      /// does not support it. The created component must be an IEnumerable of fixes, or the cast
      /// throws. Because Where is lazy, each fix's IsApplicable is checked just before it runs. A
      /// fix applied earlier can therefore change whether a later fix applies.
      /// </summary>
      private static void ApplyMdaFixes(DigitalInstrumentValues instrumentValues,
         ComponentFactory<MdaParameterConversionFixContext> mdaConversionFixFactory)
      {
         var context = new MdaParameterConversionFixContext(instrumentValues);
         if (!mdaConversionFixFactory.IsComponentSupportedFor(context))
            return;

         var mdaParameterFixes = ((IEnumerable<IMdaParameterConversionFix>)mdaConversionFixFactory.CreateComponent(context))
            .Where(x => x.IsApplicable(context.Values));
         foreach (var fix in mdaParameterFixes)
         {
            fix.Apply(context.Values);
         }
      }

      /// <summary>
      /// Builds a new value set. It holds one entry per translator under its
      /// RenamedToParameterIdentifier, followed by every original entry that no translator lists
      /// among its VariableIdentifiers. For example, a translator reading A and B and producing C
      /// turns {A, B, X} into {C, X}.
      /// </summary>
      private DigitalInstrumentValues RenameParameters(DigitalInstrumentValues parameterData,
         FirmwareConfigurationVersion configurationVersion)
      {
         // ToList forces the lazy discovery and creation in CreateRenamingTranslators to run once,
         // so the count check and the loop use the same translators.
         var translators = CreateRenamingTranslators(parameterData, _translatorDiscovery, configurationVersion).ToList();

         // if no translator found just return the original original data
         if (translators.Count == 0)
            return parameterData;

         var modifiedParameterIdentifiers = new HashSet<ParameterIdentifier>();
         // Translators read from this separate DigitalInstrumentValues built from the input, while
         // the second loop reads parameterData itself.
         var modifiedParameterData = new DigitalInstrumentValues(parameterData);
         var renamedParameterData = new DigitalInstrumentValues(parameterData.Count);

         // first process the renamed parameter set
         foreach (var translator in translators)
         {
            // Renamed entries are added before the untouched ones, so they come first in the
            // result.
            renamedParameterData.Add(translator.RenamedToParameterIdentifier, translator.DynamicDeserialize(modifiedParameterData));
            foreach (var v in translator.VariableIdentifiers)
            {
               modifiedParameterIdentifiers.Add(v);
            }
         }

         // now process the rest of the parameter data; those not already renamed by the transformations processed above
         foreach (var p in parameterData)
         {
            // if the parameter applies to a translator - skip it - we dont want to add the same parameter twice
            if (modifiedParameterIdentifiers.Contains(p.Key)) continue;

            renamedParameterData.Add(p.Key, p.Value);
         }

         return renamedParameterData;
      }

      private IEnumerable<ParameterRenamingTranslator> CreateRenamingTranslators(InstrumentValues instrumentValues,
         ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> translatorDiscovery,
         FirmwareConfigurationVersion configurationVersion)
      {
         // The discovery context carries the current values and whether the firmware platform is
         // Piccolo, so factories can decide whether they apply.
         var context = new ParameterRenamingTranslatorDiscoveryContext(instrumentValues, configurationVersion.FirmwarePlatform.IsPiccolo());
         // Errors from loading a factory are reported through OnTranslatorLoadError. Any factory
         // whose component is not an IEnumerable of translators is dropped silently. All the
         // sequences are flattened into one.
         return translatorDiscovery.SupportedComponentFactories(context, OnTranslatorLoadError)
            .Select(f => f.CreateComponent(context))
            .Where(t => t is IEnumerable<ParameterRenamingTranslator>)
            .Cast<IEnumerable<ParameterRenamingTranslator>>().SelectMany(translator => translator);
      }

      /// <summary>
      /// Logs the failing plugin type along with the exception through this converter's logger.
      /// </summary>
      private void OnTranslatorLoadError(Type t, Exception ex) =>
         _logger.Error($"Error loading custom translator plugin {t}.", ex);

      /// <summary>
      /// Converts each firmware parameter in each memory group to the type that metadata gives for
      /// its first expanded key. The one converted value is stored under every expanded key, and
      /// the result is then resolved into identifiers by PopulateFromParameterKeys.
      /// </summary>
      private static DigitalInstrumentValues ConvertFirmwareParameterValues(
         IDictionary<string, IEnumerable<KeyValuePair<string, object>>> groupedParameters,
         IFirmwareMetadataProvider metadataProvider,
         FirmwareConfigurationVersion version, IParameterNameResolver nameResolver, IParameterNameConflictResolver conflictResolver, ICategorizedLogger logger)
      {
         var latestFirmwareValuesDictionary = new Dictionary<ParameterKey, object>();
         // Metadata is fetched once per call for the given configuration version and reused for
         // every group.
         FirmwareMetadata metadata = metadataProvider.GetFirmwareMetadata(version, logger);
         foreach (var parameterGroup in groupedParameters)
         {
            // The group key is a firmware memory name and is mapped to the block name that
            // metadata uses.
            var blockName = FirmwareMetadataBackedNameResolver.GetMetadataBlockName(metadata, parameterGroup.Key);
            foreach (var firmwareParameter in parameterGroup.Value)
            {
               var parameterKey = new ParameterKey(string.Empty, blockName, firmwareParameter.Key);

               var expandedParameterKeys = FirmwareMetadataBackedNameResolver.ExpandParameterKey(metadata, parameterKey);
               // The value is converted once per firmware parameter, not once per expanded key, so
               // the first expanded key decides the target type.
               var convertedValue = ParameterValueConverter.ConvertParameterValue(metadata, expandedParameterKeys[0],
                  firmwareParameter.Value);

               // Add the parameter keys which we just found to the list of parameter keys.
               foreach (var expandedParameterKey in expandedParameterKeys)
               {
                  // Two firmware parameters that expand to the same key make Dictionary.Add throw
                  // ArgumentException.
                  latestFirmwareValuesDictionary.Add(expandedParameterKey, convertedValue);
               }
            }
         }

         // The capacity equals the number of expanded keys, which can exceed the number of
         // firmware parameters.
         var instrumentValues = new DigitalInstrumentValues(latestFirmwareValuesDictionary.Count);
         instrumentValues.PopulateFromParameterKeys(latestFirmwareValuesDictionary, nameResolver, conflictResolver, logger);
         return instrumentValues;
      }

      /// <summary>
      /// Turns MDA string values into typed values keyed for the latest firmware, using the map to
      /// find each legacy name's definition and type. An empty input gives an empty dictionary.
      /// </summary>
      private static Dictionary<ParameterKey, object> ConvertMdaParameterValues(MdaIdentityType identityType,
         IDictionary<string, string> stringValues, IDictionary<string, MdaParameterEntity> parameterMap)
      {
         // The capacity is taken from the map size, which is an upper bound only when every mapped
         // name appears once.
         var latestFirmwareValuesDictionary = new Dictionary<ParameterKey, object>(parameterMap.Count);
         foreach (var stringValue in stringValues)
         {
            if (!parameterMap.ContainsKey(stringValue.Key))
               throw new InvalidOperationException(
                  $"A parameter name and value cannot be added to the InstrumentValues object because there is no mapping for the name: {stringValue.Key}.");

            var firmwareParameterDefinition = parameterMap[stringValue.Key];
            // empty values are passed thought as fixes so we can apply defaults etc.
            object parameterValue = string.Empty;
            // Null or whitespace-only values skip type conversion and keep the empty string.
            if (!string.IsNullOrWhiteSpace(stringValue.Value))
               parameterValue = ParameterValueConverter.ConvertMdaParameterToType(stringValue.Value, firmwareParameterDefinition.ParameterType);

            // The key is written under the identity type's non-volatile memory block name. The
            // legacy name and the mapped definition are handed over so the rule can derive the
            // latest key.
            RenameMdaParameterNameRule.SetOrUpdateParameterValue(latestFirmwareValuesDictionary,
               stringValue.Key, identityType.GetNonVolatileMemoryBlockName(), firmwareParameterDefinition, parameterValue);
         }

         return latestFirmwareValuesDictionary;
      }
   }
}
