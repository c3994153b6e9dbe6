/*
 * Builds the bytes of one device firmware update script opcode that writes a set of parameter
 * values to the target. The constructor does all the work at once. It splits each parameter's
 * values into one entry per element, turning string, enum and date-time values into raw element
 * values through a round trip in the codec. It then sorts the entries, encodes them with the
 * parameter codec, and has the bitstream factory build the payload. The finished opcode byte,
 * two-byte length and payload are stored and then copied out unchanged by
 * WriteScriptElementDataBytesToArray.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents a DFU Bitstream DFU Opcode.
    /// </summary>
    public class UpdateTargetParametersViaBitstreamScriptElement : IParameterScriptElement, IHasEstimatedTargetScriptSize
    {
        /// <summary>
        /// Holds the whole opcode: byte 0 is the opcode, bytes 1–2 are the payload length in
        /// big-endian order, and the payload follows; Length and EstimatedTargetScriptSizeInBytes
        /// both report its size.
        /// </summary>
        private readonly byte[] _scriptOpcodeAndArguments;

        /// <summary>
        /// The full length of this DFU opcode, including the length of the arguments.
        /// </summary>
        public int Length => _scriptOpcodeAndArguments.Length;

        /// <summary>
        /// The opcode being executed
        /// </summary>
        public DfuGetScriptOpcodes Opcode { get; }

        /// <summary>
        /// Estimate the size of this script element on the target device
        /// </summary>
        public int EstimatedTargetScriptSizeInBytes => Length;

        /// <summary>
        /// Every argument is checked before any work, and parameterValues must also be non-empty.
        /// Any exception raised while building is logged and then rethrown, so no half-built
        /// element is returned.
        /// </summary>
        public UpdateTargetParametersViaBitstreamScriptElement(IContextPropertyProvider contextPropertyProvider,
            IElementDefinitionStorage definitionStorage,
            ILogicalParameterCodec parameterCodec,
            ILpiBitstreamScriptDataFactory writeCommandFactory, bool compressed,
            IReadOnlyCollection<KeyValuePair<ElementKey, object[]>> parameterValues,
            ICategorizedLogger logger)
        {
            contextPropertyProvider.ThrowIfNull(nameof(contextPropertyProvider));
            definitionStorage.ThrowIfNull(nameof(definitionStorage));
            parameterCodec.ThrowIfNull(nameof(parameterCodec));
            writeCommandFactory.ThrowIfNull(nameof(writeCommandFactory));
            parameterValues.ThrowIfNullOrEmpty(nameof(parameterValues));
            logger.ThrowIfNull(nameof(logger));

            try
            {
                // The capacity is the total number of single values over all parameters, which is
                // one list entry per element.
                var logicalParameterDataToBitstream = new List<KeyValuePair<ElementKey, object>>(parameterValues.Sum(x => x.Value.Length));

                foreach (var elementAndValues in parameterValues)
                {
                    // A negative element index is treated as element 0, which is the start of the
                    // parameter.
                    var elementIndex = elementAndValues.Key.ElementIndex < 0 ? 0 : elementAndValues.Key.ElementIndex;

                    //Pull the element definition for the parameter being updated
                    var elementKeyToSearchFor = new ElementKey(elementAndValues.Key.ContextIndex,
                        elementAndValues.Key.GroupIndex, elementAndValues.Key.ParameterIndex, -1);

                    // Definitions are looked up with element index -1, which is the key for the
                    // parameter as a whole rather than for one of its elements.
                    var primaryDefinition = definitionStorage.ElementToDefinitionMap[elementKeyToSearchFor];

                    if (!definitionStorage.TryGetParameterDefinitionFor(elementKeyToSearchFor,
                        out var primaryParameterDefinition))
                    {
                        throw new KeyNotFoundException(
                            $"Could not locate parameter definition for key {elementKeyToSearchFor}");
                    }

                    //If all the elements will be updated, the whole parameter is covered
                    bool isEntireParameter = elementIndex == 0 && elementAndValues.Value.Length == primaryParameterDefinition.ElementCount;

                    // A parameter counts as a string if its definition is a UTF-8 multi-element
                    // one, or if it is a multi-element definition whose first sub-definition is
                    // UTF-8.
                    bool isStringDefinition = primaryDefinition is Utf8MultiElementDefinition ||
                        (primaryDefinition is IMultiElementDefinition mDef && mDef.Definitions?.FirstOrDefault() is Utf8ElementDefinition);

                    //Expand parameter values that cannot be handled through normal bitstream writes
                    if (isStringDefinition ||
                        primaryDefinition is EnumElementDefinition ||
                        primaryDefinition is DateTimeElementDefinition ||
                        (primaryDefinition is IMultiElementDefinition iMultiElementDefinition &&
                         (iMultiElementDefinition.Definitions?.FirstOrDefault() is EnumElementDefinition
                          || iMultiElementDefinition.Definitions?.FirstOrDefault() is DateTimeElementDefinition)))
                    {
                        // Strings are split into elements by the codec round trip, so a string
                        // value must cover every element starting at element 0.
                        if (isStringDefinition && !isEntireParameter)
                        {
                            throw new InvalidOperationException("Cannot update only a portion of elements of a string element definition.");
                        }

                        logicalParameterDataToBitstream.AddRange(HandleElementDefinitionExpansionForAbstractedElements(
                                elementAndValues, isEntireParameter, primaryDefinition, parameterCodec)
                        );
                    }
                    else
                    {
                        logicalParameterDataToBitstream.AddRange(ExpandParameterElementsAndValuesToIndividualElements(
                                    elementAndValues.Key, elementAndValues.Value)
                        );
                    }
                }

                //Sort the raw elements into the proper order so things are set properly
                logicalParameterDataToBitstream.Sort((x, y) => x.Key.CompareTo(y.Key));

                // After sorting, each per-element key is swapped for its own element definition,
                // so the codec receives definitions and values in key order.
                var sortedDefinitionElementsAndValuesToUpdate =
                    logicalParameterDataToBitstream.SelectToArray(x => new KeyValuePair<IElementDefinition, object>(
                        definitionStorage.GetDefinitionFor(x.Key), x.Value));


                //Get encoded data for all parameters
                var (encodedRawParameterData, encodedIndividualElementIndexesToBitstreamBitOffsets) =
                    parameterCodec.EncodeParameters(sortedDefinitionElementsAndValuesToUpdate);

                // The element indexes passed to the factory are the keys of the offset map the
                // codec returns, in the order the map lists them.
                var elementIndexes =
                    encodedIndividualElementIndexesToBitstreamBitOffsets.Select(x => x.Key).ToList();

                var opcodeRawData =
                    writeCommandFactory.GetLpiBitstreamForParameterScript(compressed,
                        elementIndexes, encodedRawParameterData, encodedIndividualElementIndexesToBitstreamBitOffsets,
                        contextPropertyProvider);

                // The buffer size is the payload plus one opcode byte plus two length bytes. For
                // example, a 10-byte payload gives 13 bytes: the opcode, then 0x00 and 0x0A, then
                // the payload.
                _scriptOpcodeAndArguments = new byte[opcodeRawData.Length + 1 + 2];
                
                // The compressed flag selects both the opcode and the payload form the factory
                // builds.
                Opcode = compressed ? DfuGetScriptOpcodes.ScriptUpdateCompressedParametersV1 : DfuGetScriptOpcodes.ScriptUpdateParametersV1;
                _scriptOpcodeAndArguments[0] = (byte)Opcode;
                Array.Copy(opcodeRawData.Length.ToBigEndianBytes(2), 0,
                    _scriptOpcodeAndArguments, 1,
                    2);
                Array.Copy(opcodeRawData, 0, _scriptOpcodeAndArguments, 1 + 2, opcodeRawData.Length);
            }
            catch (Exception e)
            {
                logger.Error($"Caught {e.Message} attempting to generate an update target image parameter bitstream DFU opcode",
                        e);

                // A bare rethrow keeps the original exception and its stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Turns one parameter's string, enum or date-time values into raw per-element values. Each
        /// value is encoded as an unsigned integer of the element's bit width (date-times keep
        /// their own definition). The resulting bytes are then decoded with the element
        /// definitions, so the values come back in the form ordinary bitstream writes use.
        /// </summary>
        private IReadOnlyCollection<KeyValuePair<ElementKey, object>>  HandleElementDefinitionExpansionForAbstractedElements(KeyValuePair<ElementKey, object[]> elementAndValues, 
            bool isEntireParameter, IElementDefinition elementDefinition, ILogicalParameterCodec parameterCodec)
        {
            var primaryDefinition = elementDefinition;
            var elementIndex = Math.Max(0, elementAndValues.Key.ElementIndex);
            List<IElementDefinition> definitionsToDecodeFrom = null;
            //Handle Utf8MultiElementDefinition and other abstracted elements that have a single value from device but multiple values that need to be set
            //For this case, we re-encode the values as unsigned integers of the element's bit width, then 
            //decode it to produce the list of values required to write.
            if (primaryDefinition is IMultiElementDefinition primaryMultiElementDefinition)
            {
                // For a multi-element definition, the bit width comes from its first
                // sub-definition. Decoding uses only the sub-definitions from the start element
                // onward, one per supplied value. For example, a start element of 2 with 3 values
                // uses sub-definitions 2, 3 and 4.
                primaryDefinition = primaryMultiElementDefinition.Definitions.First();
                definitionsToDecodeFrom = primaryMultiElementDefinition.Definitions.Skip(elementIndex).Take(elementAndValues.Value.Length).ToList();
            }

            //If all indexes need to be encoded, use the primary definition
            if (definitionsToDecodeFrom == null)
            {
                // For a single definition, the packed bytes are decoded with that definition
                // alone.
                definitionsToDecodeFrom = new List<IElementDefinition>{ elementDefinition };
            }

            var tempRawElementsToEncode = new List<KeyValuePair<IElementDefinition, object>>(elementAndValues.Value.Length);

            for (int i = 0; i < elementAndValues.Value.Length; i++)
            {
                // The element index i keeps each temporary definition distinct, so the codec
                // places the values one after another.
                var paddingDefinition = new UnsignedIntegerElementDefinition(0, 0, 0, i,
                    (byte)primaryDefinition.BitCount, 0, uint.MaxValue, false);

                if (primaryDefinition is DateTimeElementDefinition)
                {
                    //Date time cannot be placed into an unsigned integer directly, so just re-encode it as itself
                    tempRawElementsToEncode.Add(new KeyValuePair<IElementDefinition, object>(primaryDefinition, elementAndValues.Value[i]));
                }
                else
                {
                    tempRawElementsToEncode.Add(new KeyValuePair<IElementDefinition, object>(paddingDefinition,
                        elementAndValues.Value[i]));
                }
            }

            // Item1 of the encode result is the raw byte data. Those bytes are decoded with the
            // target definitions, and the decoded values are mapped back to keys under the
            // original parameter key.
            var encodedPaddedData = parameterCodec.EncodeParameters(tempRawElementsToEncode);
            var rawElementsDecodedFromPaddedBytes = parameterCodec.DecodeParameters(encodedPaddedData.Item1, definitionsToDecodeFrom);
            return ExpandParameterElementsAndValuesToIndividualElements(elementAndValues.Key, rawElementsDecodedFromPaddedBytes.Values.Select(d => d.DecodedValue).ToArray());
        }

        /// <summary>
        /// Pairs each value with the key of consecutive elements of the same parameter, starting at
        /// the start key's element index, or at 0 if that index is negative. For example, element
        /// index 3 with two values gives keys for elements 3 and 4.
        /// </summary>
        private static IReadOnlyCollection<KeyValuePair<ElementKey, object>>
            ExpandParameterElementsAndValuesToIndividualElements(ElementKey startIndex, IReadOnlyList<object> values)
        {
            // The counter is shared by the lambda and moves forward once per key produced, so
            // values are taken in order.
            var valueIndex = 0;
            int beginningElement = Math.Max(startIndex.ElementIndex, 0);

            return Enumerable.Range(beginningElement, values.Count)
                .Select(idx => new KeyValuePair<ElementKey, object>(
                    new ElementKey(startIndex.ContextIndex, startIndex.GroupIndex, startIndex.ParameterIndex, idx),
                    values[valueIndex++])).AsReadOnlyCollection();
        }
        
        /// <summary>
        /// Copies the prebuilt opcode bytes into targetArray at targetIndex.
        /// </summary>
        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            targetArray.ThrowIfNull(nameof(targetArray));
            // targetIndex is checked against 0 and targetArray.Length - Length, so the whole
            // element fits in the target array.
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - Length);

            Array.Copy(this._scriptOpcodeAndArguments, 0, targetArray, targetIndex, Length);
        }

        public override string ToString()
        {
            // The bytes are shown as hex with spaces between them. The null-conditional operator
            // guards the output when the byte field is unset.
            return
                $"Opcode: {Opcode}, Length: {Length}, Target Script Length: {EstimatedTargetScriptSizeInBytes}{Environment.NewLine}\tBytes: {_scriptOpcodeAndArguments?.ToHexString(" ")}";
        }
    }
}
