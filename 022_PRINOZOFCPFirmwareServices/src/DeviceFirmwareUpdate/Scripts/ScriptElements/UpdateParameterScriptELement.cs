using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Internal, base class for tasking parameter updates to the device.
    /// </summary>
    public abstract class UpdateParameterScriptElement : ParameterScriptByIdElement
    {
        /// <summary>
        /// True if the configuration values are signed; otherwise, false.
        /// </summary>
        protected bool IsSigned { get; }

        /// <summary>
        /// The number of LSBits that configuration data should be pushed into.
        /// </summary>
        public int FractionalBits { get; }

        /// <summary>
        /// The total number of bits per array element (including sign and fractional bits).
        /// </summary>
        public int BitsPerElement => this.IntegerBits + this.FractionalBits + (this.IsSigned ? 1 : 0);

        /// <summary>
        /// The minimum value that can be loaded into the parameter being updated with
        /// this instance.
        /// </summary>
        protected double MinValue { get; }

        /// <summary>
        /// The maximum value that can be loaded into the parameter being updated with
        /// this instance.
        /// </summary>
        protected double MaxValue { get; }

        /// <summary>
        /// The number of integer bits (not including sign bits if applicable).
        /// </summary>
        public int IntegerBits { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="UpdateParameterScriptElement"/> that instantiates
        /// the base class with the given values.
        /// </summary>
        /// <param name="contextId">The ID for the context the parameter belongs to.</param>
        /// <param name="groupId">The ID for the group the parameter belongs to.</param>
        /// <param name="parameterId">The ID of the parameter to update.</param>
        /// <param name="elementIndex">The index of the first element to update.</param>
        /// <param name="elementCount">The number of elements to update.</param>
        /// <param name="isSigned">True if the parameter value is signed; otherwise, false.</param>
        /// <param name="fractionalBits">The number of LSBits that configuration data should be pushed into.</param>
        /// <param name="integerBits">The number of integer bits that compose the parameter being configured.</param>
        /// <param name="log">The logger to use for logging.</param>
        protected UpdateParameterScriptElement(int contextId, int groupId, int parameterId, int elementIndex, int elementCount, 
            bool isSigned, int fractionalBits, int integerBits, ICategorizedLogger log)
            : base(DetermineScriptOpcode(elementIndex, elementCount), contextId, log, groupId, parameterId, elementIndex, elementCount)
        {
            this.IsSigned = isSigned;

            // At most 31 fractional bits are allowed, so the negated count fits the 6-bit field in
            // the flags byte.
            this.FractionalBits = fractionalBits.ThrowIfOutOfBounds(nameof(fractionalBits), 0, 31);
            this.IntegerBits = integerBits.ThrowIfOutOfBounds(nameof(integerBits), 0,32);

            // Sign, integer and fractional bits together must fit in 32. For example, 16 + 15 + 1
            // = 32 is the largest allowed.
            this.BitsPerElement.ThrowIfGreaterThan(nameof(integerBits), 32);

            // The bounds only separate signed from unsigned. Any narrower range comes from the
            // element definitions that use them.
            if (this.FractionalBits > 0)
            {
                this.MaxValue = double.MaxValue;

                if (this.IsSigned)
                {
                    this.MinValue = double.MinValue;
                }
                else
                {
                    this.MinValue = 0;
                }
            }
            else
            {
                this.MaxValue = int.MaxValue;

                if (this.IsSigned)
                {
                    this.MinValue = int.MinValue;
                }
                else
                {
                    this.MinValue = 0;
                }
            }
        }

        /// <summary>
        /// Computes the signed parameter + fractional bit subtype value.
        /// </summary>
        /// <returns>The conversion flags.</returns>
        protected byte GetSignedAndFloatConversionArguments()
        {
            const ushort value_mask = 63;
            const byte signedFlag = 2;
            const int reverseFlag = 32;
            const int conversionArgumentsStart = 2;

            var signedMask = this.IsSigned ? signedFlag : (byte)0;

            // The fractional count is stored negated in six bits of two's complement. For example,
            // 15 gives -15, which is 49 after masking.
            var conversionFlags = -this.FractionalBits;

            if (conversionFlags < 0)
            {
                // Setting bit 5 on a negative value is already implied by two's complement. With
                // zero fractional bits the field stays 0.
                conversionFlags |= reverseFlag;
            }

            conversionFlags &= value_mask;

            // The field sits above the two low bits, and the signed flag is bit 1. For example, 15
            // fractional bits signed gives 49 << 2 = 196, plus 2 = 198.
            return (byte)(signedMask + (byte)((conversionFlags) << conversionArgumentsStart));
        }

        //DORMEREX-18566 - Added new opcode for elementCount:1, elementIndex:0 to reduce size of script
        private static DfuGetScriptOpcodes DetermineScriptOpcode(int elementIndex, int elementCount)
        {
            // Any array slice, even one element at a non-zero index, needs the array opcode. Only
            // a single value at index 0 uses the shorter single-value opcode.
            if (elementCount > 1 || elementIndex != 0)
            {
                return DfuGetScriptOpcodes.ScriptUpdateParameterArrayV1;
            }
            else
            {
                return DfuGetScriptOpcodes.ScriptUpdateParameterV1;
            }
        }

    }
}
