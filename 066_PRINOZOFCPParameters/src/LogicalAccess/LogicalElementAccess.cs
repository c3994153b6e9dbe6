/*
 * Translates element-level read and write requests into calls on a logical parameter reader and
 * writer, and maps keys between the MDA view and the firmware keys behind it. Here the MDA view
 * means group 0 of the context named "Manufacturer". A read turns MDA keys into firmware keys and
 * fetches a raw buffer plus the keys the reader reports. It then expands whole-parameter keys into
 * per-element keys, maps them back to MDA keys and decodes the buffer against the element
 * definitions. A write sorts and expands the values, encodes them with the definitions of the
 * requested keys, and passes the encoded buffer to the writer with the matching firmware keys. The
 * firmware-to-MDA map is built once and reused by every later read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.Utilities;
using PRINOZO.FCP.Parameters.LogicalCommands.Strategies;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    public class LogicalElementAccess : ILogicalElementAccess
    {
        private readonly ICanReadLogicalParameters _elementReader;

        private readonly ICanWriteLogicalParameters _elementWriter;

        private readonly IElementDefinitionStorage _elementDefinitions;

        private readonly ILogicalParameterCodec _logicalParameterCodec;

        private readonly IContextPropertyProvider _contextPropertyProvider;

        /// <summary>
        /// Maps each firmware element key to the MDA key of the definition that owns it; it is
        /// built on the first Value access and then reused, so the definitions are scanned only
        /// once.
        /// </summary>
        private readonly Lazy<IReadOnlyDictionary<ElementKey, ElementKey>> _lazyFirmwareToMdaElementKeyMap;

        /// <summary>
        /// Index of the context named Manufacturer, resolved once in the constructor; together with
        /// MdaGroupIndex it decides what IsInMda treats as an MDA key.
        /// </summary>
        private readonly int _mdaContextIndex;

        private const int MdaGroupIndex = 0;

        private const string MdaContextName = "Manufacturer";

        /// <summary>
        /// Builds the default reader, writer, definition storage, context provider and
        /// non-compressed codec from the protocol services; the definition storage and the context
        /// provider both draw on the firmware metadata for the given interface version.
        /// </summary>
        public LogicalElementAccess(
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            ILogicalFirmwareMetadataProvider logicalFirmwareMetadataProvider,
            IPiccoloCommandProcessor commandProcessor,
            IReadCommandSelectionStrategy readCommandSelectionStrategy,
            IWriteLogicalParametersCommandFactory writeCommandFactory,
            ICategorizedLogger categorizedLogger)
            : this(
                  new LogicalParameterReader(readCommandSelectionStrategy, commandProcessor, categorizedLogger.ParentLogger),
                  new LogicalParameterWriter(writeCommandFactory, commandProcessor, categorizedLogger.ParentLogger),
                  new ElementDefinitionStorage(
                      new FirmwareDefinitionStateFactory(
                          logicalFirmwareMetadataProvider,
                          new ElementDefinitionFactory(ListConverter.Common),
                          1,
                          0,
                          ApplicationCache.Common),
                      logicalParameterInterfaceVersion,
                      (string)null),
                  new ContextPropertyProvider(logicalFirmwareMetadataProvider.GetFirmwareMetadata(logicalParameterInterfaceVersion)),
                  new NonCompressedLogicalParameterCodec(categorizedLogger.ParentLogger))
        {
        }

        public LogicalElementAccess(
            ICanReadLogicalParameters logicalElementReader,
            ICanWriteLogicalParameters logicalElementWriter,
            IElementDefinitionStorage elementDefinitionStorage,
            IContextPropertyProvider contextPropertyProvider,
            ILogicalParameterCodec logicalParameterCodec)
        {
            _elementReader = logicalElementReader.ThrowIfNull(nameof(logicalElementReader));
            _elementWriter = logicalElementWriter.ThrowIfNull(nameof(logicalElementWriter));
            _elementDefinitions = elementDefinitionStorage.ThrowIfNull(nameof(elementDefinitionStorage));
            _contextPropertyProvider = contextPropertyProvider.ThrowIfNull(nameof(contextPropertyProvider));
            _logicalParameterCodec = logicalParameterCodec.ThrowIfNull(nameof(logicalParameterCodec));
            // The lambda reads _elementDefinitions, which is already assigned at this point, and
            // runs only when Value is first used.
            _lazyFirmwareToMdaElementKeyMap = new Lazy<IReadOnlyDictionary<ElementKey, ElementKey>>(() => CreateFirmwareToMdaElementKeyMap(_elementDefinitions));

            // First throws InvalidOperationException when no context is named Manufacturer, so
            // construction fails without that context.
            _mdaContextIndex = contextPropertyProvider.GetAllContextProperties()
                .First(context => context.Name == MdaContextName)
                .Index;
        }

        public async Task<IDictionary<ElementKey, object>> ReadElementValuesAsync(IReadOnlyCollection<ElementKey> elementsToRead)
        {
            // A null or empty request is rejected before any key conversion or device call.
            elementsToRead.ThrowIfNullOrEmpty(nameof(elementsToRead));
            var containsMdaParameter = elementsToRead.Any(IsInMda);

            if (containsMdaParameter)
            {
                // Each MDA key is replaced in place by its firmware keys, so the reader only ever
                // receives firmware keys.
                elementsToRead = ConvertMdaToFirmwareElementKeys(elementsToRead, _elementDefinitions);
            }

            var readTask = _elementReader.ReadElementValuesAsync(elementsToRead, _contextPropertyProvider);

            // The map is forced after the read is started and before it is awaited, so building it
            // overlaps the pending read instead of delaying the conversion below.
            _ = _lazyFirmwareToMdaElementKeyMap.Value;

            var readResult = await readTask.ConfigureAwait(false);

            // Item1 holds the keys the reader reports, and Item2 holds the raw buffer; keys with a
            // negative element index are expanded so that each decoded value lines up with one
            // element.
            var expandedKeys = ExpandElementKeys(readResult.Item1, _contextPropertyProvider);

            // The returned keys are checked as well, so the conversion also runs when only the
            // reported keys fall in the MDA context.
            containsMdaParameter = containsMdaParameter || expandedKeys.Any(IsInMda);

            if (containsMdaParameter)
            {
                expandedKeys = ConvertFirmwareToMdaElementKeys(expandedKeys);
            }

            // The key list must follow the order of the data in Item2, because the codec decodes
            // the buffer against these keys.
            return _logicalParameterCodec.DecodeElementValues(readResult.Item2, expandedKeys, _elementDefinitions);
        }

        public async Task WriteElementValuesAsync(IEnumerable<KeyValuePair<ElementKey, object>> elementValuesToWrite)
        {
            elementValuesToWrite.ThrowIfNullOrEmpty(nameof(elementValuesToWrite));
            var sortedListOfValues = elementValuesToWrite.AsList();
            // The values are sorted by key before they are expanded and encoded, so the request
            // buffer follows key order and not the caller's order.
            sortedListOfValues.Sort((x, y) => x.Key.CompareTo(y.Key));

            var expandedElements = ExpandElementValues(sortedListOfValues, _contextPropertyProvider);

            // Definitions are looked up for the expanded keys as the caller gave them, so MDA keys
            // are encoded with their MDA definitions.
            var keyAndDefinition = expandedElements.SelectToArray(x => new KeyValuePair<IElementDefinition, object>(_elementDefinitions.GetDefinitionFor(x.Key), x.Value));

            (var requestBuffer, var forcedRawParameterValues) = _logicalParameterCodec.EncodeParameters(keyAndDefinition);
            // The conversion runs only after encoding, and each MDA key is replaced by its
            // firmware keys in the same position for the writer.
            var firmwareElementKeys = ConvertMdaToFirmwareElementKeys(expandedElements.SelectToArray(kvp => kvp.Key), _elementDefinitions);

            await _elementWriter.WriteParameterValuesAsync(firmwareElementKeys, requestBuffer, forcedRawParameterValues, _contextPropertyProvider).ConfigureAwait(false);
        }

        private bool IsInMda(ElementKey elementKey) => elementKey.ContextIndex == _mdaContextIndex && elementKey.GroupIndex == MdaGroupIndex;

        /// <summary>
        /// Only consecutive repeats are collapsed: firmware keys A1 and A2 that both map to M give
        /// [M], while A1, X, A2 give [M, X, M].
        /// </summary>
        private List<ElementKey> ConvertFirmwareToMdaElementKeys(IReadOnlyCollection<ElementKey> firmwareElementsRead)
        {
            var elementKeysToReturn = new List<ElementKey>();

            foreach (var key in firmwareElementsRead)
            {
                if (IsInMda(key))
                {
                    // Every key in the MDA context and group must be in the map, or the dictionary
                    // indexer throws KeyNotFoundException.
                    var mdaKeyToAdd = _lazyFirmwareToMdaElementKeyMap.Value[key];

                    if (elementKeysToReturn.LastOrDefault() != mdaKeyToAdd)
                    {
                        elementKeysToReturn.Add(mdaKeyToAdd);
                    }
                }
                else
                {
                    elementKeysToReturn.Add(key);
                }
            }

            return elementKeysToReturn;
        }

        /// <summary>
        /// Keeps input order and does not remove duplicates; a key whose definition is not an MDA
        /// definition passes through unchanged.
        /// </summary>
        public static IReadOnlyCollection<ElementKey> ConvertMdaToFirmwareElementKeys(
            IReadOnlyCollection<ElementKey> elementsToRead,
            IElementDefinitionStorage elementDefinitions)
        {
            var keysToRead = new List<ElementKey>(elementsToRead.Count);

            foreach (var elementKey in elementsToRead)
            {
                var definition = elementDefinitions.GetDefinitionFor(elementKey);
                
                if (definition is IMdaElementDefinition mdaDefinition)
                {
                    var firmwareKeys = mdaDefinition.FirmwareElementKeys;
                    keysToRead.AddRange(firmwareKeys);
                }
                else
                {
                    keysToRead.Add(elementKey);
                }
            }

            return keysToRead;
        }

        /// <summary>
        /// For a multi-MDA definition only its children are mapped and not its own key; when two
        /// definitions claim the same firmware key, the one enumerated last wins.
        /// </summary>
        private static IReadOnlyDictionary<ElementKey, ElementKey> CreateFirmwareToMdaElementKeyMap(IElementDefinitionStorage elementDefinitionStorage)
        {
            var firmwareKeyToMdaKey = new Dictionary<ElementKey, ElementKey>();

            foreach (var definition in elementDefinitionStorage.AvailableParameterDefinitions)
            {
                if (definition is IMdaElementDefinition mdaElementDefinition)
                {
                    if (mdaElementDefinition is IMultiMdaElementDefinition multiMdaElementDefinition)
                    {
                        foreach (var childDefinition in multiMdaElementDefinition.Definitions)
                        {
                            // Each child must be an IMdaElementDefinition, or this cast throws
                            // InvalidCastException.
                            MapMdaElementDefinitionKey((IMdaElementDefinition)childDefinition, firmwareKeyToMdaKey);
                        }
                    }
                    else
                    {
                        MapMdaElementDefinitionKey(mdaElementDefinition, firmwareKeyToMdaKey);
                    }
                }
            }

            return firmwareKeyToMdaKey;
        }

        /// <summary>
        /// A key with a negative element index stands for the whole parameter. With three elements
        /// and the value [a, b, c], it becomes keys with element indices 0, 1 and 2 paired with a,
        /// b and c. If the parameter has one element, the value is kept whole.
        /// </summary>
        private static List<KeyValuePair<ElementKey, object>> ExpandElementValues(IEnumerable<KeyValuePair<ElementKey, object>> values, IContextPropertyProvider provider)
        {
            var valueCollection = values.AsCollection();
            var elementsToWrite = new List<KeyValuePair<ElementKey, object>>(valueCollection.Count);

            foreach (var item in valueCollection)
            {
                if (item.Key.ElementIndex < 0)
                {
                    var elementKeys = ExpandElementKey(item.Key, provider);

                    if (elementKeys.Length == 1)
                    {
                        elementsToWrite.Add(new KeyValuePair<ElementKey, object>(elementKeys[0], item.Value));
                    }
                    else if (item.Value is IEnumerable valueCollectionContent)
                    {
                        var constituentValues = valueCollectionContent.OfType<object>().ToList();

                        // The number of values must equal the element count exactly, whether the
                        // caller supplied too few or too many.
                        if (constituentValues.Count != elementKeys.Length)
                        {
                            throw new InvalidOperationException(FormattableString.Invariant($"The parameter '{item.Key}' has {elementKeys.Length} elements, but only {constituentValues.Count} values were provided."));
                        }

                        for (var i = 0; i < elementKeys.Length; i++)
                        {
                            elementsToWrite.Add(new KeyValuePair<ElementKey, object>(elementKeys[i], constituentValues[i]));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(FormattableString.Invariant($"The key '{item.Key}' was expanded to {elementKeys.Length} keys and the associated value is not a collection."));
                    }
                }
                else
                {
                    elementsToWrite.Add(new KeyValuePair<ElementKey, object>(item.Key, item.Value));
                }
            }

            return elementsToWrite;
        }

        private static List<ElementKey> ExpandElementKeys(IReadOnlyCollection<ElementKey> elementKeys, IContextPropertyProvider propertyProvider)
        {
            var toReturn = new List<ElementKey>(elementKeys.Count);

            foreach (var key in elementKeys)
            {
                if (key.ElementIndex < 0)
                {
                    toReturn.AddRange(ExpandElementKey(key, propertyProvider));
                }
                else
                {
                    toReturn.Add(key);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// The element count comes from the context's properties for the key's group and parameter;
        /// a count of 0 yields an empty array.
        /// </summary>
        private static ElementKey[] ExpandElementKey(ElementKey key, IContextPropertyProvider provider)
        {
            var count = provider.GetProperties(key.ContextIndex).GetElementCount(key.GroupIndex, key.ParameterIndex);

            var expandedKeys = new ElementKey[count];
            for (var i = 0; i < count; i++)
            {
                expandedKeys[i] = new ElementKey(key.ContextIndex, key.GroupIndex, key.ParameterIndex, i);
            }

            return expandedKeys;
        }

        private static void MapMdaElementDefinitionKey(IMdaElementDefinition mdaElementDefinition, Dictionary<ElementKey, ElementKey> map)
        {
            var mdaKey = mdaElementDefinition.DefinitionKey;

            foreach (var firmwareKey in mdaElementDefinition.FirmwareElementKeys)
            {
                map[firmwareKey] = mdaKey;
            }
        }
    }
}
