using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents the instruction to configure the specified parameter with a given value to replace whatever is in it now.
    /// </summary>
    internal class UpdateParameterByIdScriptElement : UpdateParameterScriptElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="UpdateParameterByIdScriptElement"/> class.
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
        /// <param name="parameterValue">The value to set the given subset of the parameter to.</param>
        /// <param name="log">The logger to use for logging.</param>
        public UpdateParameterByIdScriptElement(int contextId, int groupId,
            int parameterId, bool isSigned, int fractionalBits, int integerBits, double parameterValue, ICategorizedLogger log)
            : base(contextId, groupId, parameterId, 0, 1, isSigned, fractionalBits, integerBits, log)
        {
            // The sign bit counts toward the 32-bit word along with the fractional and integer
            // bits.
            var signBits = this.IsSigned ? 1 : 0;

            // This takes the number of signBits and the fractionalbits out of the formula
            // 32bitWord = ((((+-)integer)x(intbits)).(signbits).(fractbits)x0)
            var integerBitCount = 32 - this.FractionalBits - signBits;

            // The value always fills a full 32-bit word. With fractional bits the integer bits are
            // whatever remains: for example, 15 fractional bits and signed give 32 - 15 - 1 = 16.
            var elementDefinition
                = this.FractionalBits > 0
                    ? (IElementDefinition)new DoubleElementDefinition(
                        0, // key unused
                        0, // no scaling entity ID
                        0, // legacy memory model unused,
                        0, // index within the vector
                        this.MinValue,
                        this.MaxValue,
                        (byte) signBits,
                        (byte) integerBitCount,
                        (byte) this.FractionalBits,
                        false)
                    : (IElementDefinition)new IntegerElementDefinition(
                        0, // Key unused.
                        0, // Scaling entity ID
                        0, // Legacy memory model information,
                        0, // Index of element,
                        32,
                        this.IsSigned,
                        (int)this.MinValue,
                        (int)this.MaxValue,
                        false,
                        false);


            // Integer encoding truncates toward zero first, so 3.9 is encoded as 3.
            if (this.FractionalBits <= 0)
            {
                parameterValue = (int) parameterValue;
            }

            // Just encode the full value into a Fract32 value to start.
            this._parameterBytes = elementDefinition.EncodeValue(parameterValue, this.OutOfRangeCallback);
        }


        /// <summary>
        /// The length of this script element in bytes.
        /// </summary>
        public override int Length => 10;

        /// <inheritdoc />
        public override int EstimatedTargetScriptSizeInBytes => this.Length;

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
        private void OutOfRangeCallback(IElementDefinition sender, OutOfRangeOperation operation, 
            object value, object minValue, object maxValue)
        {
            // This only warns. Bringing the value back into range is left to the element
            // definition.
            this.Log.Warn($"{sender.DefinitionKey} had out of range value {value}, min: {minValue}, max: {maxValue}");
        }
        
        protected override void FillTargetArrayWithScriptElementBytes(byte[] targetArray, int targetIndex)
        {
            var i = targetIndex;

            // Opcode
            targetArray[i++] = (byte) DfuGetScriptOpcodes.ScriptUpdateParameterV1;

            byte[] bytes;

            bytes = this.GetContextAndDescendantEntityIdInBigEndianByteOrdering();

            Array.Copy(bytes, 0, targetArray, i, bytes.Length);

            i += sizeof(uint);

            // The layout is opcode, 4 ID bytes, one flags byte, then the value bytes. That is 10
            // bytes when the value encodes to 4 bytes.
            targetArray[i++] = this.GetSignedAndFloatConversionArguments();

            Array.Copy(this._parameterBytes, 0, targetArray, i, this._parameterBytes.Length);
        }

        /// <summary>
        /// The parameter bytes to send to the device (as a 32-bit word).
        /// </summary>
        private readonly byte[] _parameterBytes;
    }
}
