using System;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents the configuration to preserve a set of contexts on the target targetFirmwareComponent.
    /// </summary>
    public class SaveContextsByTargetIndexScriptElement : IParameterScriptElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveContextsByTargetIndexScriptElement"/>
        /// with the given values.
        /// </summary>
        /// <param name="scriptOpcode">The device script opcode that represents a save operation.</param>
        /// <param name="targetDefinitionContextIndices">A list of indices of the contexts on the device to save.</param>
        public SaveContextsByTargetIndexScriptElement(DfuGetScriptOpcodes scriptOpcode, params ushort[] targetDefinitionContextIndices)
        {
            // An empty list is rejected, so every element written here names at least one context.
            targetDefinitionContextIndices.ThrowIfNullOrEmpty(nameof(targetDefinitionContextIndices));

            // The index count is written as a single byte, so no more than 255 indices fit in one
            // element.
            if (targetDefinitionContextIndices.Length > byte.MaxValue)
            {
                const byte maxItemCount = byte.MaxValue;

                throw new ArgumentOutOfRangeException(nameof(targetDefinitionContextIndices), $"{nameof(targetDefinitionContextIndices)} had more than {maxItemCount} indices.");
            }

            switch (scriptOpcode)
            {
                // V1
                case DfuGetScriptOpcodes.SaveVectorsWithOpID:
                    // V2
                case DfuGetScriptOpcodes.SaveVectorsWithOpIDv2:
                    // V1 writes each index as one byte and V2 as two bytes, so only V1 limits
                    // index values to 255.
                    if (scriptOpcode == DfuGetScriptOpcodes.SaveVectorsWithOpID
                        && targetDefinitionContextIndices.Any(x => x > byte.MaxValue))
                    {
                        const byte maxIndex = byte.MaxValue;

                        throw new ArgumentOutOfRangeException(nameof(targetDefinitionContextIndices), $"{nameof(targetDefinitionContextIndices)} had an index > {maxIndex} but doesn't support the V2 script opcode.");
                    }

                    this.Opcode = scriptOpcode;
                    // The caller's array is kept by reference, so later changes to it change the
                    // bytes written.
                    this._contextTargetDefinitionIndices = targetDefinitionContextIndices;
                    break;

                default:
                    // Only the two save-vectors opcodes are accepted; any other opcode is rejected
                    // here.
                    throw new ArgumentOutOfRangeException(nameof(scriptOpcode), "scriptOpcode must be one of the opcodes to save a list of contexts by target firmware index.");
            }
        }

        /// <summary>
        /// True if V1 opcode to transfer context by target firmware index was used; otherwise, false.
        /// </summary>
        private bool IsScriptV1 => this.Opcode == DfuGetScriptOpcodes.SaveVectorsWithOpID;

        /// <summary>
        /// The length of this script element in bytes.
        /// </summary>
        public int Length
        {
            get
            {
                // The 2 is the opcode byte plus the count byte. Each index then adds 1 byte under
                // V1 or 2 under V2. For example, three V2 indices give 2 + 3 * 2 = 8 bytes.
                return
                    // Opcode
                    2

                    // Count of target indices to save and then the list of target indices to save.
                    + (this._contextTargetDefinitionIndices.Length * (this.IsScriptV1 ? 1 : 2));
            }
        }

        /// <inheritdoc />
        public DfuGetScriptOpcodes Opcode { get; }

        /// <inheritdoc />
        public int EstimatedTargetScriptSizeInBytes => this.Length;

        /// <inheritdoc />
        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            targetArray.ThrowIfNull(nameof(targetArray));
            // The upper bound keeps the whole element inside the array, so the writes below cannot
            // run past its end.
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - this.Length);

            var i = targetIndex;

            // Opcode
            targetArray[i++] = (byte)this.Opcode;

            // Count of vectors
            targetArray[i++] = (byte)this._contextTargetDefinitionIndices.Length;

            // This must match the per-index width used in Length, or the bounds check above no
            // longer covers the loop.
            var bytesPerIndex = this.IsScriptV1 ? 1 : 2;

            // List of vector indices
            for (var j = 0; j < this._contextTargetDefinitionIndices.Length; j++)
            {
                // Each index is widened to int and written in bytesPerIndex bytes, most
                // significant first. For example, 300 under V2 becomes 0x01 0x2C.
                var indexBytes = ((int)this._contextTargetDefinitionIndices[j]).ToBigEndianBytes(bytesPerIndex);

                Array.Copy(indexBytes, 0, targetArray, i, bytesPerIndex);

                i += bytesPerIndex;
            }
        }


        /// <summary>
        /// The indices of the firmware targetFirmwareComponent contexts to save.
        /// </summary>
        private readonly ushort[] _contextTargetDefinitionIndices;
    }
}
