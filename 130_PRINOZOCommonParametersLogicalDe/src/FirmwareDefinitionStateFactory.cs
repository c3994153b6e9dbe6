namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using ComponentFramework.Utils;
    using FirmwareMetadataProvider;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalModel.Entity;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;

    /// <summary>Represents a factory creating the <see cref="FirmwareDefinitionState"/> of the current in-memory firmware.</summary>
    public class FirmwareDefinitionStateFactory : IFirmwareDefinitionStateProvider
    {
        /// <summary>Specifies the major version of the largest definition set this class currently supports.</summary>
        public const int LargestKnownMdaMajorVersion = 1;

        /// <summary>Represents the expected prefix for an environment memory context's name, i.e. "Memory15".</summary>
        private const string MemoryPrefix = "Memory";

        /// <summary>Specifies the platform firmware's Memory Definition Array's parameter group ID.</summary>
        private const short MdaGroupId = 85;

        /// <summary>Represents an <see cref="ApplicationCache"/> against which to perform caching during definition state fetching.</summary>
        private readonly IApplicationCache _applicationCache;

        /// <summary>Represents the <see cref="IElementDefinitionFactory"/> used to create <see cref="IElementDefinition"/> instances from <see cref="ILogicalParameter"/> instances.</summary>
        private readonly IElementDefinitionFactory _definitionFactory;

        /// <summary>Represents the <see cref="ILogicalFirmwareMetadataProvider"/> by which the current firmware's Logical Memory Map is checked.</summary>
        private readonly ILogicalFirmwareMetadataProvider _metadataProvider;

        /// <summary>Represents the major version expected for the Memory Definition Array.</summary>
        private readonly int _mdaVersionMajor;

        /// <summary>Represents the minor version expected for the Memory Definition Array.</summary>
        private readonly int _mdaVersionMinor;

        /// <summary>Initializes a new instance of the <see cref="FirmwareDefinitionStateFactory"/> class.</summary>
        /// <param name="metadataProvider">Specifies the <see cref="ILogicalFirmwareMetadataProvider"/> by which the current firmware's Logical Memory Map is checked.</param>
        /// <param name="definitionFactory">Specifies the <see cref="IElementDefinitionFactory"/> used to create <see cref="IElementDefinition"/> instances from <see cref="ILogicalParameter"/> instances.</param>
        /// <param name="mdaVersionMajor">Specifies the major version expected for the Memory Definition Array.</param>
        /// <param name="mdaVersionMinor">Specifies the minor version expected for the Memory Definition Array.</param>
        /// <param name="applicationCacheOverride">Specifies an optional <see cref="ApplicationCache"/> to use instead of <see cref="ApplicationCache.Common"/>.</param>
        public FirmwareDefinitionStateFactory(ILogicalFirmwareMetadataProvider metadataProvider, IElementDefinitionFactory definitionFactory, int mdaVersionMajor, int mdaVersionMinor, IApplicationCache applicationCacheOverride = null)
        {
            // A null metadata provider or definition factory fails here at construction rather
            // than later, inside the first state build.
            this._metadataProvider = metadataProvider.ThrowIfNull(nameof(metadataProvider));
            this._definitionFactory = definitionFactory.ThrowIfNull(nameof(definitionFactory));
            this._mdaVersionMajor = mdaVersionMajor;
            this._mdaVersionMinor = mdaVersionMinor;
            // Without an override, every instance shares ApplicationCache.Common, so equal use
            // case names from separate factories read and write the same cache.
            this._applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
        }

        /// <summary>Gets a new <see cref="FirmwareDefinitionState"/> based on the current firmware's Logical Memory Map data.</summary>
        /// <param name="logicalParameterInterfaceVersion">Specifies the <see cref="ILogicalParameterInterfaceVersion"/> for which to get a reference <see cref="FirmwareDefinitionState"/>.</param>
        /// <param name="useCaseName">Specifies an optional name for the caller's use case for reference. Specify null (the default) to not perform caching.</param>
        /// <returns>Returns the <see cref="FirmwareDefinitionState"/>.</returns>
        public FirmwareDefinitionState GetFirmwareDefinitionState(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, string useCaseName = null)
        {
            // Metadata is fetched lazily inside the delegate, so a cache hit never calls the
            // metadata provider.
            Func<FirmwareDefinitionState> createFirmwareDefinitionState = () =>
                {
                    var firmwareMetadata = this._metadataProvider.GetFirmwareMetadata(logicalParameterInterfaceVersion);
                    return CreateFirmwareDefinitionState(firmwareMetadata, this._definitionFactory);
                };
            // A null use case name skips the cache entirely and builds a fresh state on every
            // call.
            if (useCaseName == null)
            {
                return createFirmwareDefinitionState();
            }

            // Entries are keyed by interface version within a cache named by the use case, so two
            // use cases never share a state even for the same version.
            return this._applicationCache.GetCache<ILogicalParameterInterfaceVersion, FirmwareDefinitionState>(useCaseName, 2)
                .AddOrGetExisting(logicalParameterInterfaceVersion, createFirmwareDefinitionState);
        }

        /// <summary>Creates a new <see cref="FirmwareDefinitionState"/> from the provided <see cref="ILogicalFirmwareMetadata"/>.</summary>
        /// <param name="metadata">Specifies the <see cref="ILogicalFirmwareMetadata"/> containing the Logical Memory Map data.</param>
        /// <param name="elementDefinitionFactory">Specifies the <see cref="IElementDefinitionFactory"/> to use when decoding parameters.</param>
        /// <returns>Returns the <see cref="FirmwareDefinitionState"/>.</returns>
        private static FirmwareDefinitionState CreateFirmwareDefinitionState(ILogicalFirmwareMetadata metadata, IElementDefinitionFactory elementDefinitionFactory)
        {
            var elementCount = 0;
            var presetIndices = new List<int>();
            // The ConcurrentDictionary arguments are a concurrency level of 2 and an initial
            // capacity of 1000. The maps are later cast to IReadOnlyDictionary, which
            // ConcurrentDictionary implements.
            IDictionary<ParameterIdentifier, IElementDefinition> parameterDefinitions = new ConcurrentDictionary<ParameterIdentifier, IElementDefinition>(2, 1000);
            IDictionary<ElementKey, IElementDefinition> elementDefinitions = new ConcurrentDictionary<ElementKey, IElementDefinition>(2, 1000);
            IDictionary<ElementKey, ParameterIdentifier> elementToParameterMap = new ConcurrentDictionary<ElementKey, ParameterIdentifier>(2, 1000);
            IDictionary<ElementKey, ILogicalParameter> elementToParameterDefinitionMap = new ConcurrentDictionary<ElementKey, ILogicalParameter>(2, 1000);
            // A duplicate key from any context makes Add throw, which aborts the whole build. No
            // partial state is returned.
            foreach (var context in metadata.Contexts)
            {
                ((int)context.Index).ThrowIfGreaterThan(nameof(context), byte.MaxValue);
                // A context named "Memory3", in any case, adds preset index 2, so preset indices
                // are zero-based. Names whose suffix does not parse are not recorded as presets.
                if (context.Name.StartsWith(MemoryPrefix, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(context.Name.Substring(MemoryPrefix.Length), NumberStyles.Any, CultureInfo.InvariantCulture, out var presetIndex))
                {
                    // A "Memory0" context would produce -1, and no range check is applied.
                    presetIndices.Add(presetIndex - 1);
                }

                foreach (var group in context.Groups.Values)
                {
                    // The MDA group's elements come from the fixed element table, not from the
                    // group's own parameters, so its parameters are skipped in the loop below.
                    var isMdaGroup = group.Id == MdaGroupId;
                    if (isMdaGroup)
                    {
                        elementCount += CreateMdaElements(parameterDefinitions, elementDefinitions, elementToParameterMap, context, group);
                    }

                    foreach (var parameter in group.Parameters.Values)
                    {
                        if (isMdaGroup)
                        {
                            continue;           // Pre-handled.
                        }

                        // Element count is the sum over ordinary parameters plus the count that
                        // CreateMdaElements returns.
                        elementCount += parameter.ElementCount;
                        var identifier = new ParameterIdentifier(context.Name, parameter.Name);
                        var definition = elementDefinitionFactory.Create(context.Index, group.Index, parameter);
                        parameterDefinitions.Add(identifier, definition);
                        var elementKey = definition.DefinitionKey;
                        elementDefinitions.Add(elementKey, definition);
                        // A key with ElementIndex -1 stands for the whole parameter. Both lookup
                        // maps use this form, so callers have to normalise element keys to it
                        // before looking up.
                        var parameterElementKey = new ElementKey(elementKey.ContextIndex, elementKey.GroupIndex, elementKey.ParameterIndex, -1);
                        // The definition is stored under its own key and, when that key names a
                        // specific element, also under the parameter-level key. This keeps
                        // parameter-level lookups working in both cases.
                        if (elementKey.ElementIndex != -1)
                        {
                            elementDefinitions.Add(parameterElementKey, definition);
                        }

                        elementToParameterMap.Add(parameterElementKey, identifier);
                        elementToParameterDefinitionMap.Add(parameterElementKey, parameter);

                        // Include all sub-definition(s) for the parameter.
                        if (definition is IMultiElementDefinition multiElementDefinition)
                        {
                            // Sub-definition keys have to differ from the parent's keys, or Add
                            // throws here.
                            foreach (var subDefinition in multiElementDefinition.Definitions)
                            {
                                elementDefinitions.Add(subDefinition.DefinitionKey, subDefinition);
                            }
                        }
                    }
                }
            }

            return new FirmwareDefinitionState
            {
                ElementCount = elementCount,
                ParameterToDefinitionMap = (IReadOnlyDictionary<ParameterIdentifier, IElementDefinition>)parameterDefinitions,
                ElementToDefinitionMap = (IReadOnlyDictionary<ElementKey, IElementDefinition>)elementDefinitions,
                ElementToParameterMap = (IReadOnlyDictionary<ElementKey, ParameterIdentifier>)elementToParameterMap,
                ElementToParameterDefinitionMap = (IReadOnlyDictionary<ElementKey, ILogicalParameter>)elementToParameterDefinitionMap,
                PresetIndices = presetIndices,
            };
        }

        /// <summary>Creates the parameter values for the MDA elements in the specified parameter data. This method must be called whenever the MDA parameter group is detected.</summary>
        /// <param name="parameterToDefinitionMap">Specifies the mapping of <see cref="ParameterIdentifier"/> to parameter value(s) to populate.</param>
        /// <param name="elementToDefinitionMap">Specifies the mapping of <see cref="ElementKey"/> to parameter value(s) to populate.</param>
        /// <param name="elementToParameterMap">Specifies the mapping of <see cref="ElementKey"/> to <see cref="ParameterIdentifier"/> to populate.</param>
        /// <param name="context">Specifies the <see cref="ILogicalParameterContext"/> to fill.</param>
        /// <param name="group">Specifies the <see cref="ILogicalParameterGroup"/> to fill.</param>
        /// <returns>Returns the total element count of the MDA parameters.</returns>
        private static int CreateMdaElements(IDictionary<ParameterIdentifier, IElementDefinition> parameterToDefinitionMap, IDictionary<ElementKey, IElementDefinition> elementToDefinitionMap, IDictionary<ElementKey, ParameterIdentifier> elementToParameterMap, ILogicalParameterContext context, ILogicalParameterGroup group)
        {
            // MDA elements are laid out back to back in the table's order. The running bit index
            // is each element's bit offset, so reordering the table shifts every later element.
            var mdaElements = PiccoloMdaElementDefinitions.Elements;
            var multiBitMdaElementDefinitions = new List<IMdaElementDefinition>(MdaParameterTypeData.MaximumMdaRecordBitCount);
            var firmwareBitIndex = 0;
            var elementCount = 0;
            foreach (var mdaElementData in mdaElements)
            {
                // A null entry stands for one reserved bit. It advances the offset and creates no
                // definition.
                if (mdaElementData == null)
                {
                    // Example: elements of 8, null, 4 bits sit at bit offsets 0, 9 and 10.
                    firmwareBitIndex++;
                    continue;
                }

                var mdaElementDefinition = CreateMdaElementDefinition(context.Index, group.Index, mdaElementData, firmwareBitIndex);
                elementToDefinitionMap.Add(mdaElementDefinition.DefinitionKey, mdaElementDefinition);
                firmwareBitIndex += mdaElementData.BitCount;
                // The count includes each element of a multi-element parameter but not the
                // combined definition built below.
                elementCount++;

                // Is this the last element for the MDA parameter? Add its parameter to the dictionaries if so.
                ParameterIdentifier? parameterIdentifier = null;
                // ElementCount 0 marks a scalar. For a multi-element parameter, elements are
                // assumed to arrive consecutively in ElementIndex order, ending with ElementCount
                // - 1.
                var isSingleElement = mdaElementData.ElementCount == 0;
                var isLastElementOfMulti = !isSingleElement && mdaElementData.ElementIndex == mdaElementData.ElementCount - 1;
                if (isSingleElement || isLastElementOfMulti)
                {
                    parameterIdentifier = new ParameterIdentifier(context.Name, mdaElementData.ParameterName);
                }

                if (isSingleElement)
                {
                    // Scalar: Add this element's definition as the parameter's definition.
                    parameterToDefinitionMap.Add(parameterIdentifier.Value, mdaElementDefinition);
                    var key = mdaElementDefinition.DefinitionKey;
                    elementToParameterMap.Add(new ElementKey(key.ContextIndex, key.GroupIndex, key.ParameterIndex, -1), parameterIdentifier.Value);
                }
                else
                {
                    // Multi-element; Add the parameter definition for collection of elements.
                    multiBitMdaElementDefinitions.Add(mdaElementDefinition);
                    // Only the last element triggers the combined definition, built from
                    // everything gathered since the last Clear. An interleaved or missing final
                    // element would mix or leave elements in the buffer.
                    if (isLastElementOfMulti)
                    {
                        IMultiMdaElementDefinition multiElementDefinition;
                        switch (mdaElementData.ParameterType)
                        {
                            case MemoryModel.Entity.ParameterType.Utf8:
                                // Cast throws InvalidCastException if a gathered element is not of
                                // the type this case expects. That holds because
                                // CreateMdaElementDefinition maps each ParameterType to a fixed
                                // class.
                                multiElementDefinition = new Utf8MultiMdaElementDefinition(multiBitMdaElementDefinitions.Cast<ByteMdaElementDefinition>());
                                break;

                            case MemoryModel.Entity.ParameterType.Bool:
                                multiElementDefinition = new CollectionMdaElementDefinition<bool>(multiBitMdaElementDefinitions.Cast<BooleanMdaElementDefinition>());
                                break;

                            case MemoryModel.Entity.ParameterType.Integer:
                            // Int32 and UInt32 share the integer collection. Signedness is kept in
                            // each element definition.
                            case MemoryModel.Entity.ParameterType.UnsignedInt:
                                multiElementDefinition = new CollectionMdaElementDefinition<int>(multiBitMdaElementDefinitions.Cast<IntegerMdaElementDefinition>());
                                break;

                            default:
                                throw new InvalidOperationException("Unhandled multi-element MDA parameter type: " + mdaElementData.ParameterType);
                        }

                        parameterToDefinitionMap.Add(parameterIdentifier.Value, multiElementDefinition);
                        elementToParameterMap.Add(multiElementDefinition.DefinitionKey, parameterIdentifier.Value);
                        elementToDefinitionMap.Add(multiElementDefinition.DefinitionKey, multiElementDefinition);
                        // The buffer is cleared so the next multi-element parameter starts empty.
                        multiBitMdaElementDefinitions.Clear();
                    }
                }
            }

            return elementCount;
        }

        /// <summary>Create an <see cref="IMdaElementDefinition"/> with the provided metadata and bit index.</summary>
        /// <param name="contextIndex">Specifies the context index for the element.</param>
        /// <param name="groupIndex">Specifies the group index for the element.</param>
        /// <param name="mdaElementData">Specifies the <see cref="MdaElementData"/> for the element definition.</param>
        /// <param name="bitIndex">Specifies the bit index for the element.</param>
        /// <returns>Returns the <see cref="IMdaElementDefinition"/> for the MDA element.</returns>
        private static IMdaElementDefinition CreateMdaElementDefinition(int contextIndex, int groupIndex, MdaElementData mdaElementData, int bitIndex)
        {
            // An unknown type throws here, before anything is added to the maps.
            switch (mdaElementData.ParameterType)
            {
                case MemoryModel.Entity.ParameterType.Bool:
                    return new BooleanMdaElementDefinition(contextIndex, groupIndex, mdaElementData.ParameterIndex, mdaElementData.ElementIndex, bitIndex);

                case MemoryModel.Entity.ParameterType.Utf8:
                    return new ByteMdaElementDefinition(contextIndex, groupIndex, mdaElementData.ParameterIndex, mdaElementData.ElementIndex, bitIndex);

                case MemoryModel.Entity.ParameterType.UnsignedInt:
                    // Only unsigned integers honour HasImpliedNegative. The Int32 case always
                    // passes false.
                    return new IntegerMdaElementDefinition(contextIndex, groupIndex, mdaElementData.ParameterIndex, mdaElementData.ElementIndex, (byte)mdaElementData.BitCount, false, bitIndex, mdaElementData.MinValue, mdaElementData.MaxValue, mdaElementData.HasImpliedNegative);

                case MemoryModel.Entity.ParameterType.Integer:
                    return new IntegerMdaElementDefinition(contextIndex, groupIndex, mdaElementData.ParameterIndex, mdaElementData.ElementIndex, (byte)mdaElementData.BitCount, true, bitIndex, mdaElementData.MinValue, mdaElementData.MaxValue, false);

                case MemoryModel.Entity.ParameterType.DateTime:
                   return new DateTimeMdaElementDefinition(contextIndex, groupIndex, mdaElementData.ParameterIndex, mdaElementData.ElementIndex, bitIndex);

                default:
                    throw new InvalidOperationException("ParameterType not found");
            }
        }
    }
}
