using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    public class ParameterScriptElementFactory : IParameterScriptElementFactory
    {
        private readonly ICategorizedLogger _logger;
        private readonly ILogicalParameterDefinitionAndInstantiation _sourceFirmwareMetadata;
        private readonly ILogicalParameterDefinitionAndInstantiation _targetFirmwareMetadata;
        private readonly IReadOnlyCollection<PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities> _supportedScriptOpcodes;
        private readonly ILpiBitstreamScriptDataFactory _lpiBitstreamDataFactory;

        public Version MinimumDfuPackageFormatVersion { get; } = new Version(1, 0);
        /// <summary>
        /// Initializes a factory for DFU parameter script elements.
        /// </summary>
        /// <param name="scriptOpcodeCapabilities">A collection of the allowed DFU script opcodes for the device.</param>
        /// <param name="sourceLogicalFirmwareMetadata">The logical definition metadata for the source firmware image.</param>
        /// <param name="targetLogicalFirmwareMetadata">The logical definition metadata for the target firmware image.</param>
        /// <param name="logger">The instance of the logger to use for logging information about the script execution.</param>
        /// <param name="optionalLpiBitstreamDataFactoryOverride">An optional override to provide a custom LPI bitstream script data factory (i.e. for testing).</param>
        public ParameterScriptElementFactory(
            IReadOnlyCollection<PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities> scriptOpcodeCapabilities,
            ILogicalParameterDefinitionAndInstantiation sourceLogicalFirmwareMetadata,
            ILogicalParameterDefinitionAndInstantiation targetLogicalFirmwareMetadata,
            ICategorizedLogger logger,
            ILpiBitstreamScriptDataFactory optionalLpiBitstreamDataFactoryOverride = null)
        {
            _sourceFirmwareMetadata = sourceLogicalFirmwareMetadata.ThrowIfNull(nameof(sourceLogicalFirmwareMetadata));
            _targetFirmwareMetadata = targetLogicalFirmwareMetadata.ThrowIfNull(nameof(targetLogicalFirmwareMetadata));
            scriptOpcodeCapabilities.ThrowIfNull(nameof(scriptOpcodeCapabilities));
            
            _logger = logger.ThrowIfNull(nameof(logger));
            
            //Filter out the save parameter list capability, it is not used by this factory
            _supportedScriptOpcodes = scriptOpcodeCapabilities
                                        .ThrowIfNull(nameof(scriptOpcodeCapabilities))
                                        .Except(new[] {PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveParameterListToAfs})
                                        .Distinct()
                                        .ToHashSet();

            // Without an override, the default bitstream data factory is built on the same logger
            // and the common protocol context request factory.
            _lpiBitstreamDataFactory = optionalLpiBitstreamDataFactoryOverride ?? 
                                        new LpiBitstreamScriptDataFactory(_logger, PRINOZO.FCP.Protocols.Piccolo.ProtocolContextRequestFactory.Common);
                                            
        }

        public IReadOnlyCollection<PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities> SupportedScriptCommandCapabilities => _supportedScriptOpcodes;

        /// <inheritdoc cref="IParameterScriptElementFactory.CreateSaveFileByIdScriptElement" />
        public IParameterScriptByIdElement CreateSaveFileByIdScriptElement(int fileId, PRINOZO.FCP.Protocols.Piccolo.Generated.FileTypeIds fileExtensionId)
        {
            // Saving a file by ID is the fallback for contexts as well. A device without this
            // capability cannot preserve AFS files at all.
            if (!_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveFileById))
            {
                _logger.Error($"{PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptOpcodes.Afs_SaveFileById} is not supported by this device. Cannot save AFS files.");
                throw new InvalidOperationException($"{PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptOpcodes.Afs_SaveFileById} is not supported by this device.");
            }
            
            _logger.Debug(() => $"{nameof(CreateSaveFileByIdScriptElement)} called for AFS File ID {fileId}, extension {fileExtensionId}");
            return new SaveFileByIdScriptElement(fileId, fileExtensionId);
        }

        private IParameterScriptByIdElement CreateSaveSourceParameterByIdScriptElement(ParameterIdentifier parameterId, int elementCount)
        {
            //Quick normalization of the specified parameter identifier in case an element index was accidentally specified for the
            //overload that doesn't take element count, or to account for the default context ('Primary' for logical device) prefix.
            ParameterIdentifier adjustedSourceParameterId = NormalizeParameterIdentifier(parameterId);
            (PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterContext ctx, PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter p) parameterDefinition = GetLogicalDefinitionOfParameterAndContainingContextForId(adjustedSourceParameterId);

            // A missing element index counts as element 0.
            int defaultSourceElementIndex = parameterId.Element.GetValueOrDefault();
            // A lone element at a nonzero index still needs the array form, since only that form
            // carries a start index.
            bool isSaveParameterArray = elementCount > 1 || defaultSourceElementIndex != 0;

            // The requested span must lie within the source parameter. For example, index 2 with
            // count 3 needs at least 5 elements.
            if (defaultSourceElementIndex + elementCount > parameterDefinition.p.ElementCount)
            {
                throw new ArgumentOutOfRangeException(nameof(elementCount), $"{parameterId} has {parameterDefinition.p.ElementCount} elements, index {defaultSourceElementIndex} and count {elementCount} exceed that.");
            }

            if(isSaveParameterArray) //Is a save parameter array since there is more than one element
            {
                return new SaveParameterArrayByIdScriptElement(parameterDefinition.ctx.Id, parameterDefinition.p.ParameterGroup.Id, parameterDefinition.p.Id, _logger, defaultSourceElementIndex, elementCount, parameterDefinition.p.Properties.SizeInBits);
            }
            //Else is regular save parameter
            return new SaveParameterByIdScriptElement(parameterDefinition.ctx.Id, parameterDefinition.p.ParameterGroup.Id, parameterDefinition.p.Id, _logger);
        }

        public IReadOnlyCollection<IParameterScriptElement> CreateSaveParametersScriptElement(IReadOnlyDictionary<ParameterIdentifier, IReadOnlyList<PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange>> parameterRangesToSave, bool useSaveParameterListInContextOpcodeIfSupported = true)
        {
            parameterRangesToSave.ThrowIfNullOrEmpty(nameof(parameterRangesToSave));

            bool useParameterListOpcode = _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveParameterListToAfs) &&
                                          useSaveParameterListInContextOpcodeIfSupported;

            //Try to optimize which opcode is used based on the normalized IDs. Logically, it seems we could possibly just execute save
            //parameters in context for each normalized ID Context grouping, however in practice this iterates over TASK a lot more than
            //save parameter by ID or save parameter list operations do, in addition to requiring hundreds of milliseconds on each
            //execution for an operation that should take no more than 1-2ms. As a result, a hybrid solution is used.
            List<IParameterScriptElement> saveScripts = new List<IParameterScriptElement>();

            //Detach the key-pair values into more informative pieces we can use
            //Also normalize the key ParameterIdentifier to avoid various downstream issues using the ParameterIdentifier convenience structure
            List<(ParameterIdentifier identifier, 
                    PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter parameterDefinition, 
                    IReadOnlyList<PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange> elements, 
                    int contextId)> normalizedParameterKeys = parameterRangesToSave
                                                                .Select(x =>
                                                                {
                                                                    // Keys are stripped of any element index. The ranges
                                                                    // in the value, not the key, decide which elements
                                                                    // are saved.
                                                                    ParameterIdentifier adjustedSourceParameterId = NormalizeParameterIdentifier(x.Key);
                                                                    (PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterContext ctx, PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter p) parameterDefinition = GetLogicalDefinitionOfParameterAndContainingContextForId(adjustedSourceParameterId);

                                                                    IReadOnlyList<PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange> ranges = x.Value;
                                                                    //Set the default range as the full regular of elements
                                                                    if(ranges is null || ranges.Count <= 0) 
                                                                    {
                                                                        ranges = new PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange[] { new PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange(0, parameterDefinition.p.ElementCount) };
                                                                    }

                                                                    return (adjustedSourceParameterId, parameterDefinition.p, ranges, (int) parameterDefinition.ctx.Id);
                                                                })
                                                                .AsList();

            //First partition the requests that cover all elements of a parameter, which need only one save operation each
            List<(ParameterIdentifier identifier, 
                    PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter parameterDefinition,
                    IReadOnlyList<PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange> elements, 
                    int contextId)> singleElementSaveRequests = normalizedParameterKeys
                                                                    .Where(x => x.elements.Any(r => r.Index == 0 && r.Count == x.parameterDefinition.ElementCount)).AsList();

            //Any others only cover some of the element ranges
            List<(ParameterIdentifier identifier, 
                    PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter parameterDefinition, 
                    IReadOnlyList<PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange> elements, 
                    int contextId)> multiElementSaveRequests = normalizedParameterKeys
                                                                    .Except(singleElementSaveRequests).AsList();

            if (useParameterListOpcode)
            {
                // The requests covering all elements are grouped by context Id, with one save parameter list operation per context.
                foreach (var saveOpGrouping in singleElementSaveRequests.GroupBy(x => x.contextId))
                {
                    //As of 04/2022, the Save Parameter List opcode doesn't take element index/count into account, so it is only used
                    //for requests that cover all elements.
                    saveScripts.Add(new SaveParametersInContextByIdScriptElement(saveOpGrouping.Key, saveOpGrouping.Select(x => x.parameterDefinition).ToArray()));
                }
            }
            else
            {
                //Without the parameter list opcode, each request covering all elements gets its own save element
                List<IParameterScriptByIdElement> savesForAllMultiElementRequests = singleElementSaveRequests
                                                                                        .Select(x => CreateSaveSourceParameterByIdScriptElement(x.identifier, x.parameterDefinition.ElementCount)).AsList();
                saveScripts.AddRange(savesForAllMultiElementRequests);
            }

            // Handles the requests covering only some elements, with one save per element range.
            foreach ((ParameterIdentifier Name, PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter parameterDefinition, IReadOnlyList<PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange> ranges, int ContextId) in multiElementSaveRequests)
            {
                // Single throws unless exactly one source context has this ID.
                PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterContext doContext = _sourceFirmwareMetadata.Definition.Contexts.Single(ctx => ctx.Id == ContextId);
                IEnumerable<IParameterScriptByIdElement> scripts = ranges
                                                                        .Select(range =>
                                                                        {
                                                                            // The range index is placed back into the identifier
                                                                            // because the save builder reads the start index
                                                                            // from Element.
                                                                            ParameterIdentifier rangedParameterId = new ParameterIdentifier(Name.Context, Name.Name, range.Index);
                                                                            return CreateSaveSourceParameterByIdScriptElement(rangedParameterId, range.Count);
                                                                        });
                saveScripts.AddRange(scripts);
            }
            return saveScripts;
        }

        /// <summary>
        /// Only the element index is dropped; context and name are kept. An identifier without an
        /// element is returned unchanged.
        /// </summary>
        private static ParameterIdentifier NormalizeParameterIdentifier(ParameterIdentifier parameterIdentifier)
        {
            if (parameterIdentifier.Element.HasValue == false)
            {
                return parameterIdentifier;
            }

            return new ParameterIdentifier(parameterIdentifier.Context, parameterIdentifier.Name);
        }

        private (PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterContext, PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter) GetLogicalDefinitionOfParameterAndContainingContextForId(ParameterIdentifier parameterIdentifier)
        {
            // This area is matched by fixed context and parameter names, case-insensitively. It
            // bypasses the instantiation lookup entirely.
            bool isManufacturerDataAreaSave = parameterIdentifier.Context.Equals("Manufacturer", StringComparison.OrdinalIgnoreCase) &&
                                              parameterIdentifier.Name.Equals("ManufacturerDataArea", StringComparison.OrdinalIgnoreCase);
                
            PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterContext definingContext = null;
            PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter paramDefinition = null;

            if (!isManufacturerDataAreaSave)
            {
                PRINOZO.Common.Parameters.LogicalDefinitions.IElementDefinition elementDefinitionOfParameter;
                if (!_sourceFirmwareMetadata.Instantiation.TryGetDefinitionFor(parameterIdentifier, out elementDefinitionOfParameter))
                {
                    _logger.Error($"Could not find an associated element definition for {parameterIdentifier}");
                    throw new KeyNotFoundException($"Could not find an associated element definition for {parameterIdentifier}");
                }

                // Element index -1 builds a key for the parameter as a whole. The parameter
                // definition is keyed that way, not per element.
                var elementKey = new PRINOZO.Common.Parameters.MemoryModel.Entity.ElementKey(elementDefinitionOfParameter.DefinitionKey.ContextIndex,
                    elementDefinitionOfParameter.DefinitionKey.GroupIndex,
                    elementDefinitionOfParameter.DefinitionKey.ParameterIndex,
                    -1);
                if (!_sourceFirmwareMetadata.Instantiation.TryGetParameterDefinitionFor(elementKey, out PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter p))
                {
                    _logger.Error($"Could not find an associated logical entity definition for {parameterIdentifier}");
                    throw new KeyNotFoundException($"Could not find an associated logical entity definition for {parameterIdentifier}");
                }

                // Single throws if no context, or more than one context, in the source definition
                // has this index.
                definingContext = _sourceFirmwareMetadata.Definition.Contexts.Single(x => x.Index == elementDefinitionOfParameter.DefinitionKey.ContextIndex);
                paramDefinition = p;
            }
            else
            {
                //Manufacturer data area is a static thing that the exact context ID, parameter group and parameter all (from experience) 
                //as it can't be used elsewhere in the firmware (no where else uses this saved data) and we don't (currently as of 7/2021) 
                //have an actual logical entity definition for this static area.
                definingContext = _sourceFirmwareMetadata.Definition.Contexts.Single(x => x.Id == 67);
                // These fixed IDs must exist in the source definition. Single throws if context 67
                // is missing or repeated, and the indexers fail if the group or parameter is
                // missing.
                paramDefinition = definingContext.Groups[(ushort) 85].Parameters[(ushort) 851];
            }

            return (definingContext, paramDefinition);
        }

        private IParameterScriptByIdElement CreateUpdateTargetImageParameterByIdScriptElement(PRINOZO.Common.Parameters.MemoryModel.Entity.ElementKey parameterId, object[] elementValues)
        {
            elementValues.ThrowIfNull(nameof(elementValues));
            // Null entries are rejected before conversion, which would otherwise turn them into
            // meaningless doubles.
            if (elementValues.Any(vals => vals is null))
            {
                throw new ArgumentException($"A null element was included in the element value array.", nameof(elementValues));
            }
            // Both update capabilities are required, because the element built below can be either
            // the single-value form or the array form.
            if(_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.UpdateDevicePropertyWithElementIndex) == false ||
                _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.UpdateDevicePropertyValue) == false)
            {
                throw new InvalidOperationException("Required DFU parameter script opcodes to update parameter(s) are not supported by this device.");
            }

            //Detach the source image/firmware versions and shed details for a DFU script parameter update specification
            var normalizedParameterId = new PRINOZO.Common.Parameters.MemoryModel.Entity.ElementKey(parameterId.ContextIndex, parameterId.GroupIndex, parameterId.ParameterIndex, -1);
            
            // The lookup uses the target image's metadata. Save operations use the source image's
            // metadata instead.
            if (!_targetFirmwareMetadata.Instantiation.TryGetParameterDefinitionFor(normalizedParameterId, out PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter logicalParameterDefinition))
            {
                _logger.Error($"Could not find an associated logical entity definition for {parameterId}");
                throw new KeyNotFoundException($"Could not find an associated logical entity definition for {parameterId}");
            }
            if (!_targetFirmwareMetadata.Instantiation.TryGetDefinitionFor(normalizedParameterId, out PRINOZO.Common.Parameters.LogicalDefinitions.IElementDefinition elementDefinition))
            {
                _logger.Error($"Could not find an associated logical entity definition for {parameterId}");
                throw new KeyNotFoundException($"Could not find an associated logical entity definition for {parameterId}");
            }

            if (logicalParameterDefinition is not PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter parameterDefinition)
            {
                _logger.Error($"Received a {logicalParameterDefinition.GetType().Name} instead of a {nameof(PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter)} for {parameterId}");
                throw new InvalidOperationException($"Received a {logicalParameterDefinition.GetType()} instead of a parameter definition for {parameterId}");
            }

            // A negative ElementIndex, such as the -1 used for a whole-parameter key, is clamped
            // to start at element 0.
            int elementIndex = Math.Max(0, parameterId.ElementIndex);
            int updateElementCount = elementValues.Length;

            // The update must fit inside the target parameter. For example, index 4 with 3 values
            // needs at least 7 elements.
            if ((elementIndex + updateElementCount) > parameterDefinition.ElementCount)
            {
                throw new ArgumentOutOfRangeException(nameof(elementValues), $"{parameterId} has {parameterDefinition.ElementCount} elements, index {elementIndex} and count {updateElementCount} exceed that.");
            }

            // Any offset other than 0 needs the array form, because the single-value element
            // carries no element index.
            bool elementIndexUpdateEnabled = elementIndex > 0;

            //Convert values to a well formed double array for our (pending) UpdateParameterByIdScriptElement
            double[] valuesAsDouble = ConvertElementValuesToDouble(elementValues, elementDefinition);

            //More than one value has to be sent as an element array.
            elementIndexUpdateEnabled |= valuesAsDouble.Length > 1;

            //To accommodate changes in parameter serialization lengths, the EM signals that they only want the lower number of bits that are moved each time
            //(i.e. 12 bit fractional is sent as 12 bits not 16) and leaves it to the device to properly sign extend and place into memory as appropriate size.
            var context = _targetFirmwareMetadata.Definition.Contexts.First(ctx => ctx.Index == elementDefinition.DefinitionKey.ContextIndex);

            PRINOZO.Common.Parameters.LogicalModel.Entity.IParameterProperties propertiesOfParameter = parameterDefinition.Properties;
            // A null sign bit count is treated as unsigned.
            bool containsSignedValue = (propertiesOfParameter.SignBitCount.GetValueOrDefault()) > 0;
            int scriptContextId = context.Id;
            ushort scriptParameterGroupId = parameterDefinition.ParameterGroup.Id;
            ushort scriptParameterId = parameterDefinition.Id;
            int scriptFractionalBits = propertiesOfParameter.FractionalBitCount.GetValueOrDefault();
            // Only the integer magnitude bits are sent, with the fraction and sign counts removed.
            // For example, SizeInBits 16 with 12 fractional bits and 1 sign bit gives 16 - 12 - 1
            // = 3.
            int scriptSizeInBits = propertiesOfParameter.SizeInBits - propertiesOfParameter.FractionalBitCount.GetValueOrDefault() - propertiesOfParameter.SignBitCount.GetValueOrDefault();

            //If the definition is multi-component, look at the first definition since they should all encode/use the same data
            var firstElementDefinition = elementDefinition;
            if (elementDefinition is PRINOZO.Common.Parameters.LogicalDefinitions.IMultiElementDefinition multiElementDefinition)
            {
                firstElementDefinition = multiElementDefinition.Definitions.First();
            }
            
            //Some definition types need special handling:
            if (firstElementDefinition is PRINOZO.Common.Parameters.LogicalDefinitions.EnumElementDefinition enumDefinition)
            {
                // Enums carry no fractional part, so zero fractional bits keep their values from
                // being scaled.
                scriptFractionalBits = 0; //Guarantee enums aren't getting shifted in strange ways. Can conceivably (?) fix some bit alignment issues
                if (elementIndexUpdateEnabled)
                {
                    //EM sends enums as unsigned 8-bit values unless this is an array set/update then it needs to send 16 bits
                    //We drop the sign bit for array updates, as it surely doesn't change anything. We need 16 bits for enums array updates since the FCP device code seems to use the data type as determining the size, not the size field...
                    scriptSizeInBits = 16;
                    // A signed enum gives one of its 16 bits to the sign, leaving 15 magnitude
                    // bits.
                    if (containsSignedValue)
                    {
                        --scriptSizeInBits;
                    }
                }
                //Else we are doing a single value update, in which case the actual size of the enum is important (since element updates just take a uint16 and a uint8 count there's no way to convey actual size)
            }
            else if (firstElementDefinition is PRINOZO.Common.Parameters.LogicalDefinitions.BooleanElementDefinition booleanDefinition)
            {
                scriptFractionalBits = 0;
                // Booleans are always sent unsigned and, in array form, as 1 bit each.
                containsSignedValue = false;
                if (elementIndexUpdateEnabled)
                {
                    scriptSizeInBits = 1;
                }
            }
            else if (firstElementDefinition is PRINOZO.Common.Parameters.LogicalDefinitions.Utf8ElementDefinition utfDefinition)
            {
                scriptFractionalBits = 0;
                if (elementIndexUpdateEnabled)
                {
                    // UTF-8 elements are sent as 8 bits each in array form.
                    scriptSizeInBits = 8;
                }
                containsSignedValue = false; //no allowance for this, probably no purpose for it
            }
            
            if (elementIndexUpdateEnabled == false) //Simple single element update
            {
                //Prepare the update specification
                //Don't need to use target version information for script execution/version matching comparisons, the source metadata, (i.e. Header context, GUID ID)
                //  appears to be the only thing the device checks against. If we ever need to affect any ol' device, a setting to choose between Source.Descriptor vs Target.Descriptor to 
                //  be used for the version checking at the start of the script could be a valid solution.

                return new UpdateParameterByIdScriptElement(scriptContextId, scriptParameterGroupId, scriptParameterId, containsSignedValue, scriptFractionalBits, scriptSizeInBits, valuesAsDouble[0], _logger);
            }

            //Else we'll do the parameter value update as an element array, which can update single or multiple values at a certain offset
            return new UpdateParameterArrayByIdScriptElement(scriptContextId, scriptParameterGroupId, scriptParameterId, containsSignedValue, scriptFractionalBits, scriptSizeInBits, elementIndex, valuesAsDouble, _logger);
        }

        public IReadOnlyCollection<IParameterScriptElement> CreateUpdateTargetImageParametersScriptElements(IReadOnlyCollection<KeyValuePair<PRINOZO.Common.Parameters.MemoryModel.Entity.ElementKey, object[]>> elementValues)
        {
            elementValues.ThrowIfNullOrEmpty(nameof(elementValues));
            //Without an LPI bitstream opcode, each value is updated with its own update parameter script element
            if(_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLpiScript) == false &&
                _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLz4LpiScript) == false)
            {
                return elementValues.Select(x => CreateUpdateTargetImageParameterByIdScriptElement(x.Key, x.Value)).AsReadOnlyCollection();
            }

            //Else we need to create a bitstream now
            var bitstreamMetadataContextProvider = new PRINOZO.Common.Parameters.LogicalModel.ContextPropertyProvider(_targetFirmwareMetadata.Definition);
            bool isCompressedBitstreamSupported = _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLz4LpiScript);
            PRINOZO.Common.Parameters.LogicalDefinitions.ILogicalParameterCodec lpiBitCodec = null;
            var protocolContext = new ProtocolContextRequestFactory();
            // The compressed codec is preferred whenever the LZ4 bitstream capability is present,
            // even if the plain one is too.
            if (isCompressedBitstreamSupported)
            {
                lpiBitCodec = new PRINOZO.Common.Parameters.LogicalDefinitions.CompressedLogicalParameterCodec(_logger.ParentLogger);
            }
            else
            {
                lpiBitCodec = new PRINOZO.Common.Parameters.LogicalDefinitions.NonCompressedLogicalParameterCodec(_logger.ParentLogger);
            }

            // All updates go into a single bitstream element, whatever the number of entries.
            return new UpdateTargetParametersViaBitstreamScriptElement[] { new UpdateTargetParametersViaBitstreamScriptElement(bitstreamMetadataContextProvider, _targetFirmwareMetadata.Instantiation, lpiBitCodec, _lpiBitstreamDataFactory, isCompressedBitstreamSupported, elementValues, _logger) };
        }

        private double[] ConvertElementValuesToDouble(object[] elementValues, IElementDefinition elementDefinition)
        {
            IElementDefinition definitionForValue = elementDefinition;
            if (elementDefinition is IMultiElementDefinition multiElementDefinition)
            {
                definitionForValue = multiElementDefinition.Definitions.First();
            }

            //Check for the encoding of a DateTime, which we'll want to prepare in properly unsigned eharness first
            if (definitionForValue is DateTimeElementDefinition dateTimeElementDefinition)
            {
                // This is a 32-bit unsigned decoder covering 0 to uint.MaxValue, used only to
                // reinterpret the encoded DateTime bytes.
                UnsignedIntegerElementDefinition uintElementDefinition = new UnsignedIntegerElementDefinition(1, 1, 1, 0, (byte) 32, 0u, uint.MaxValue, false);
                return elementValues.Select(vals =>
                {
                    //Encode/decode to uint32 to get the EM into the standard DateTime representation (uint32 seconds) if it's just a raw DateTime
                    byte[] encodedDateTimeBuffer = dateTimeElementDefinition.EncodeValue(vals, OutOfRangeCallback); //encode to the proper number of bytes
                    //Decode the raw (unsigned) uint32 bytes
                    return Convert.ToDouble(uintElementDefinition.DecodeValue(encodedDateTimeBuffer, OutOfRangeCallback));
                }).ToArray();
            }

            // Invariant culture keeps string values from being parsed with the machine's decimal
            // separator.
            return elementValues.Select(vals => Convert.ToDouble(vals, CultureInfo.InvariantCulture)).ToArray();
        }
        /// <summary>
        /// Out-of-range values during encode or decode are logged as warnings and do not stop the
        /// conversion.
        /// </summary>
        private void OutOfRangeCallback(IElementDefinition sender, OutOfRangeOperation operation, object value, object minValue, object maxValue)
        {
            _logger.Warn($"{sender.DefinitionKey} had out of range value {value}, min: {minValue}, max: {maxValue}");
        }

        /// <summary>
        /// No more than this many context indices are placed in one save element.
        /// </summary>
        private const int AssumedMaxNumberOfEmbeddedParametersPerCheckPointScript = 255;

        public IReadOnlyCollection<IParameterScriptElement> CreateSaveContextScriptElements(params int[] contextIds)
        {
            contextIds.ThrowIfNullOrEmpty(nameof(contextIds));

            bool isSaveContextList = _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveContextListToAfsByTargetIndices);

            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveContextToAfsByTargetIndex) == false &&
                isSaveContextList == false) 
            {
                _logger.Info("The device does not support the DFU script opcode to save a list of context indices. Contexts will be saved individiually by ID.");
                // Without index-based context saves, each context ID is saved as an AFS logic
                // parameter file. This path needs SaveFileById, or it throws.
                return contextIds.Select(id => CreateSaveFileByIdScriptElement(id, PRINOZO.FCP.Protocols.Piccolo.Generated.FileTypeIds.AfsLogicParameters)).AsReadOnlyCollection();
            }

            // The list capability selects the checkpoint opcode. Otherwise the per-index save
            // opcode is used.
            var saveOpcode = isSaveContextList ? PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptOpcodes.CreateCheckPointToResumeSourceContextByIds :
                                                PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptOpcodes.Context_SaveByTargetIndexEx;

            var contextIdsToSave = new HashSet<int>(contextIds);
            // Contexts are saved by their index in the target image, not by ID. The indices come
            // out in the target definition's order, not in the order of contextIds.
            ushort[] targetLogicalContextIndices = _targetFirmwareMetadata.Definition.Contexts.Where(x => contextIdsToSave.Contains(x.Id)).Select(x => x.Index).ToArray();
            
            // Duplicate IDs are already collapsed by the set. A smaller index array therefore
            // means at least one requested ID has no context in the target definition. An ID
            // matched by more than one context also makes the counts differ.
            if(contextIdsToSave.Count != targetLogicalContextIndices.Length)
            {
                _logger.Error("There was a mismatch between the set of target context IDs to preserve, and the available context indices in our LPI definition metadata.");
                throw new KeyNotFoundException("Could not locate the index of one or more contexts selected for preservation.");
            }

            //Can do a maximum of 255 saves per script command, so split up as needed.
            IParameterScriptElement[] saveScripts = new IParameterScriptElement[(targetLogicalContextIndices.Length + AssumedMaxNumberOfEmbeddedParametersPerCheckPointScript - 1) / AssumedMaxNumberOfEmbeddedParametersPerCheckPointScript];
            
            for(int i=0;i<saveScripts.Length;++i)
            {
                // The chunk start must match the divisor used to size the array above. If the two
                // differ, chunks overlap or leave gaps.
                int taskIndex = i * AssumedMaxNumberOfEmbeddedParametersPerCheckPointScript;
                // The last chunk takes only what is left. For example, with 300 indices the second
                // chunk starts at 255 and takes min(45, 255) = 45.
                int contextIndicesInTaskCount = Math.Min(targetLogicalContextIndices.Length - taskIndex, AssumedMaxNumberOfEmbeddedParametersPerCheckPointScript);
                ushort[] contextIndicesToSave = targetLogicalContextIndices.QuickSkip(taskIndex).Take(contextIndicesInTaskCount).ToArray();
                saveScripts[i] = new SaveContextsByTargetIndexScriptElement(saveOpcode, contextIndicesToSave);
            }
            

            return saveScripts;
        }
        
        public IReadOnlyCollection<IParameterScriptByIdElement> CreateSaveGroupsByIdScriptElement(int contextId, params int[] groupsToSaveById)
        {
            groupsToSaveById.ThrowIfNullOrEmpty(nameof(groupsToSaveById));

            //If the device supports save by list, we can return just a single save script element.
            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveGroupListToAfsByContextId) == false)
            {
                //Otherwise, if using a device that doesn't support that we'll iterate through each group ID and make an element to save for each
                _logger.Info("The device does not support the DFU script opcode to save a list of group ids. Groups will be saved individiually by ID.");
                // There is one save element per group ID, in the given order. Duplicate IDs
                // produce duplicate saves.
                return groupsToSaveById.Select(id => new SaveGroupByIdScriptElement(contextId, id, _logger)).AsReadOnlyCollection();
            }

            // The whole list of group IDs goes into one element for the given context.
            return new SaveGroupsInContextByIdScriptElement[] { new SaveGroupsInContextByIdScriptElement(contextId, groupsToSaveById) };
        }

        /// <summary>
        /// The cost depends only on which capability the device has, not on the context passed in.
        /// Checks run from the cheapest operation to the most expensive.
        /// </summary>
        public int EstimateContributionToTargetImageScriptSize(PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterContext context)
        {
            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveContextListToAfsByTargetIndices))
            {
                return 2;
            }
            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveContextToAfsByTargetIndex))
            {
                return 1;
            }
            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveFileById))
            {
                return 5;
            }

            // A device without any of the three capabilities cannot preserve contexts, so no
            // estimate is possible.
            throw new InvalidOperationException("No DFU parameter script opcodes are supported by this device that can preserve an AFS file or context.");
        }

        /// <summary>
        /// Like the context overload, this cost depends only on device capabilities.
        /// </summary>
        public int EstimateContributionToTargetImageScriptSize(PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameterGroup context)
        {
            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveGroupListToAfsByContextId))
            {
                return 5;
            }
            if (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveGroupByIdToAfs))
            {
                return 9;
            }

            throw new InvalidOperationException("No DFU parameter script opcodes are supported by this device that can preserve a group.");
        }

        public int EstimateContributionToTargetImageScriptSize(PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalParameter parameter, bool willValuesBeUpdated, IReadOnlyCollection<Preservation.ElementRange> elements = null)
        {
            bool isSaveArrayOpcodeSupported = _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveParameterListToAfs);
            bool isCompressedBitstreamSupported = _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLz4LpiScript);
            // An update is possible through any of the single-value, array or bitstream
            // capabilities. The check throws only when none of them is present.
            if (willValuesBeUpdated && (       _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.UpdateDevicePropertyWithElementIndex) == false &&
                                        _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.UpdateDevicePropertyValue) == false &&
                                        _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLpiScript) == false &&
                                        _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLz4LpiScript) == false))
            {
                _logger.Error("The device does not support any parameter script opcodes capable of updating a parameter.");
                throw new InvalidOperationException("The device does not support any known DFU script update parameter opcodes.");
            }
            if (willValuesBeUpdated == false && (_supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveParameterToAfs) == false &&
                                        _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveParameterListToAfs) == false &&
                                        _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SaveParameterArrayByIdToAfs) == false))
            {
                _logger.Error("The device does not support any parameter script opcodes capable of preserving a parameter.");
                throw new InvalidOperationException("The device does not support any known DFU script save parameter opcodes.");
            }

            // Null means the whole parameter, but an empty collection is rejected as a
            // contradiction.
            if (elements is not null && elements.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(elements), $"{elements} is not null but contains zero element ranges.");
            }

            int estimatedContributionToImageSize = 0;

            //Set default selections of elements
            if(elements is null)
            {
                elements = new PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange[] { new PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation.ElementRange(0, parameter.ElementCount) };
            }

            // A subset is detected by the total element count. Overlapping ranges can add up to
            // the full count or more and will not count as a subset.
            bool isSubsetOfElementsDefined = elements.Sum(x => x.Count) < parameter.ElementCount;
            bool needsAtLeastFourBytesForArrayDescriptor = parameter.ElementCount == 1 &&
                                                            willValuesBeUpdated == false &&
                                                            !isSaveArrayOpcodeSupported;
            bool needsAtLeastFourBytesForUpdateData = (parameter.ElementCount == 1) && willValuesBeUpdated;
            // Single-element parameters that are updated, or saved without the array save
            // capability, get a fixed minimum cost.
            if (needsAtLeastFourBytesForArrayDescriptor || needsAtLeastFourBytesForUpdateData)
            {
                //8-bit update with DeviceLoad8IndexedLongValue, LPI uninested min value
                //8-bit save with DeviceSaveParameterToAfs, LPI uninested min value
                estimatedContributionToImageSize = 10;
            }
            //Not every protocol supports element array parameter save/update commands (i.e. those before Elite, LF 2019), but those that do need an aggregation of all of the save ranges
            //for size estimation purposes
            else if ((willValuesBeUpdated || isSaveArrayOpcodeSupported == false) ||
                        isSubsetOfElementsDefined)
            {
                int minimumSizeForParameterUpdateOrParameterSave = 0;
                foreach (ElementRange range in elements)
                {
                    //Calculate the size as if doing a multi-element update/save starting at the corresponding element index
                    //ScriptTag32.BaseLength(7) + NumberOfParameters(2) + ElementIndex(2) + OperandLength(Count bits / 8) + LPI Nested min value(1)
                    minimumSizeForParameterUpdateOrParameterSave += 11 +
                                                                      (((7 + (range.Count) * parameter.Properties.SizeInBits) / 8));
                }
                
                //Calculate the size as if doing a full multi-element update/save starting at the first element
                //ScriptTag32.BaseLength(7) + NumberOfParameters(2) + ElementIndex(2) + OperandLength(Count bits / 8) + LPI Nested min value(1)
                int minimumSizeForFullArrayParameterUpdateOrParameterSave = 11 +
                                                                  (((7 + (parameter.ElementCount) * parameter.Properties.SizeInBits) / 8));

                // One full-array operation can cost less than several partial ranges, because each
                // range pays the 11 fixed bytes again. The estimate keeps the smaller of the two
                // totals.
                if (minimumSizeForFullArrayParameterUpdateOrParameterSave < minimumSizeForParameterUpdateOrParameterSave)
                {
                    minimumSizeForParameterUpdateOrParameterSave = minimumSizeForFullArrayParameterUpdateOrParameterSave;
                }

                estimatedContributionToImageSize = minimumSizeForParameterUpdateOrParameterSave;
            }
            else
            {
                //If either of these op codes are supported, we can use SaveParameterById or UpdateParameterById
                //8-bit param count with LPI uninested min value
                estimatedContributionToImageSize = 2;
            }

            if(willValuesBeUpdated)
            {
                if (isCompressedBitstreamSupported || _supportedScriptOpcodes.Contains(PRINOZO.FCP.Protocols.Piccolo.Generated.DfuGetScriptCapabilities.SetNextAfsBitstreamLpiScript))
                {
                    //Bitstream(s) are likely to be much smaller than the size anticipated here due to other parameters sharing the same metadata, and bit-level entropy compression being used.
                    estimatedContributionToImageSize = (int) (estimatedContributionToImageSize * 0.2); //We'll underestimate and guess 20% size
                }
            }

            return estimatedContributionToImageSize;
        }
    }
}
