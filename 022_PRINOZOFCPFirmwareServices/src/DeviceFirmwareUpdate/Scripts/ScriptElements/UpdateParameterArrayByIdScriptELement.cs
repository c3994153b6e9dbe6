using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents the instruction to configure the specified parameter or parameter-subset with an array of value to replace whatever is in it now.
    /// </summary>
    public class UpdateParameterArrayByIdScriptElement : UpdateParameterScriptElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="UpdateParameterArrayByIdScriptElement"/> class.
        /// </summary>
        /// <param name="contextId">
        /// The identifier for the context that the group and the specified parameter belong to.
        /// </param>
        /// <param name="groupId">
        /// The identifier for the group that the specified parameter belongs to.
        /// </param>
        /// <param name="parameterId">
        /// The identifier for the parameter to configure with the update.
        /// </param>
        /// <param name="isSigned">True if the configuration values are signed; otherwise, false.</param>
        /// <param name="fractionalBits">The number of LSBits that configuration data should be pushed into.</param>
        /// <param name="integerBits">The number of integer bits that compose the parameter being configured.</param>
        /// <param name="elementIndex">The starting index (zero-based) of the items being updated in a parameter array.</param>
        /// <param name="elementValues">The values to set the given subset of the parameter to.</param>
        /// <param name="log">The logger to use for logging.</param>
        public UpdateParameterArrayByIdScriptElement(int contextId, int groupId, int parameterId, bool isSigned, int fractionalBits, int integerBits, int elementIndex, double[] elementValues, ICategorizedLogger log) 
            : base(contextId, groupId, parameterId, elementIndex, elementValues.Length, isSigned, fractionalBits, integerBits, log)
        {
            elementValues.ThrowIfNull(nameof(elementValues));

            // Encode the data now since we know the count and bit width per element already.

            List<IElementDefinition> elementDefinitions = null;

            // One sign bit is counted when the values are signed, matching BitsPerElement.
            var signBits = isSigned ? 1 : 0;

            // With fractional bits the values are encoded as fixed-point doubles. Otherwise they
            // are encoded as plain integers of BitsPerElement bits.
            if (this.FractionalBits > 0)
            {
                // There is one definition per updated position, indexed from elementIndex, so the
                // element at index 5 gets definition index 5.
                elementDefinitions =
                    Enumerable.Range(elementIndex, this.ElementCount.Value)
                        .Select(index => (IElementDefinition) new DoubleElementDefinition(
                            0, // key unused
                            0, // no scaling entity ID
                            0, // legacy memory model unused,
                            index, // index within the vector
                            this.MinValue,
                            this.MaxValue, 
                            (byte) signBits, 
                            (byte)this.IntegerBits, 
                            (byte)this.FractionalBits, 
                            false))
                        .ToList();
            }
            else
            {
                elementDefinitions =
                    Enumerable.Range(elementIndex, this.ElementCount.Value)
                        .Select(index => (IElementDefinition)new IntegerElementDefinition(
                            0, // Key unused.
                            0, // Scaling entity ID
                            0, // Legacy memory model information,
                            index, // Index of element,
                            (byte)this.BitsPerElement,
                            isSigned,
                            (int)this.MinValue,
                            (int)this.MaxValue,
                            false,// <- LSBit default
                            false))
                        .ToList();

                // Convert all the values to integers now to avoid rounding below.
                for (var i = 0; i < elementValues.Length; i++)
                {
                    // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2. It
                    // overwrites the caller's array in place.
                    elementValues[i] = (int) elementValues[i];
                }
            }

            // The codec packs the values without compression, so the result length can be checked
            // against the bit count below.
            var codec = new NonCompressedLogicalParameterCodec(this.Log.ParentLogger);

            var valueIndex = 0;

            // Values are paired with definitions in array order. This relies on the selector
            // running once per value in sequence.
            var keyedValueDictionary =
                elementValues.Select(val => (object)val)
                    .ToDictionary(x => elementDefinitions[valueIndex++]);

            var encodedValueResult = codec.EncodeParameters(keyedValueDictionary);

            var parameterValueData = encodedValueResult.Item1;

            // The expected size is the total bits rounded up to whole bytes. For example, three
            // 12-bit elements give 36 bits, which is 5 bytes.
            var dataBits = this.BitsPerElement * elementValues.Length;

            var expectedLength = dataBits / 8;

            if(dataBits % 8 != 0)
            {
                expectedLength++;
            }

            // A size mismatch would make Length disagree with the bytes written, so construction
            // fails instead.
            if (parameterValueData.Length != expectedLength)
            {
                throw new InvalidOperationException(
                    $"Expected {expectedLength} attempting to encode logical parameter at Context ID: {ContextOrFileId}, Parameter ID: {LogicalParameterId}, but received {parameterValueData.Length}");
            }

            this._parameterValueData = parameterValueData;
        }

        /// <summary>
        /// The length of this script element in bytes.
        /// </summary>
        public override int Length => ScriptElementLengthMinusData + this._parameterValueData.Length;

        /// <inheritdoc />
        public override int EstimatedTargetScriptSizeInBytes => ScriptElementLengthMinusData + ((7 + (this.ElementCount.Value * this.BitsPerElement)) / 8);

        /// <summary>
        /// Gives a callback method to the <see cref="IElementDefinition"/> instance to handle situations where a given value is out of range for the parameter.
        /// </summary>
        /// <remarks>
        /// Values that are out of range cause a warning to be logged and then they
        /// are set to the nearest in-range value.
        /// </remarks>
        /// <param name="sender">The object that called this method.</param>
        /// <param name="operation">Identifies what was being done at the time it was found to be out of range.</param>
        /// <param name="value">The value assigned to the encoder, regardless of if it was in 
        /// range or not.</param>
        /// <param name="minValue">The minimum legal value for the element.</param>
        /// <param name="maxValue">The maximum legal value for the element.</param>
        private void OutOfRangeCallback(IElementDefinition sender, OutOfRangeOperation operation, object value, object minValue, object maxValue)
        {
            // This only logs. Any clamping of the value is done by the element definition that
            // calls back.
            this.Log.Warn(
                $"{sender.DefinitionKey} had out of range value {value}, min: {minValue}, max: {maxValue}");
        }

        protected override void FillTargetArrayWithScriptElementBytes(byte[] targetArray, int targetIndex)
        {
            var i = targetIndex;

            // Opcode
            targetArray[i++] = (byte) DfuGetScriptOpcodes.ScriptUpdateParameterArrayV1;

            byte[] bytes;

            // The ID bytes are copied whole, but the index advances a fixed four bytes below, so
            // the two must agree.
            bytes = this.GetContextAndDescendantEntityIdInBigEndianByteOrdering();

            Array.Copy(bytes, 0, targetArray, i, bytes.Length);

            i += sizeof(uint);

            // [ 16 bits ] first_index
            // [ 16 bits ] num_indices
            bytes = ((uint) ((((ushort)this.ElementIndex.Value) << 16) + ((ushort)this.ElementCount.Value))).ToBigEndianBytes(sizeof(uint));

            Array.Copy(bytes, 0, targetArray, i, bytes.Length);

            i += sizeof(uint);

            // The flags byte carries the sign bit and the negated fractional-bit count (see
            // GetSignedAndFloatConversionArguments).
            targetArray[i++] = this.GetSignedAndFloatConversionArguments();

            // The bit width lets the reader unpack the packed data that follows.
            targetArray[i++] = (byte)this.BitsPerElement;

            // With 5 data bytes, the element is 11 + 5 = 16 bytes: opcode, 4 ID bytes, 4
            // index/count bytes, flags, and width.
            Array.Copy(this._parameterValueData, 0, targetArray, i, this._parameterValueData.Length);
        }

        /// <summary>
        /// The encoded data that represents the values to type to the positions in the array to update, starting from <see cref="ElementIndex"/> and extending for
        /// <see cref="ElementCount"/> - 1 elements.
        /// </summary>
        private readonly byte[] _parameterValueData;

        /// <summary>
        /// The number of elements in the script output for everything *except* the data for
        /// the array.
        /// </summary>
        /// <remarks>
        /// We chose 11 because it has a slight overestimate of the accuracy
        /// of the cost savings.
        /// </remarks>
        private const int ScriptElementLengthMinusData = 11;
    }
}
