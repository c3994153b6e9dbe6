using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents the instruction to save the context that each of the groups in the specified context belong to.
    /// </summary>
    public class SaveParametersInContextByIdScriptElement : IParameterScriptByIdElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveParametersInContextByIdScriptElement"/>
        /// with the given values.
        /// </summary>
        /// <param name="contextId">The identifier for the context that contains the specified groups.</param>
        /// <param name="parameters">The parameters to save as part of an update.</param>
        public SaveParametersInContextByIdScriptElement(int contextId, IReadOnlyCollection<ILogicalParameter> parameters)
        {
            // The context ID goes out as two bytes, so it must lie between 0 and 65535.
            this._contextId = contextId.ThrowIfOutOfBounds(nameof(contextId), 0, ushort.MaxValue);

            // A null or empty collection is rejected before the count is checked.
            parameters.ThrowIfNullOrEmpty(nameof(parameters));

            // The parameter count is written as one byte, which caps one element at 255
            // parameters.
            if(parameters.Count > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(parameters), $"{nameof(parameters)} has a length of {parameters.Count}, which exceeds the maximum count of parameters that can be preserved with a single instance of this script element.");
            }

            // Only the IDs are kept. Each one is written as two bytes in the data section.
            this._parameterIdsToSave = parameters.Select(x => (int)x.Id).AsList();

            // 8 bits per param for prodid definition
            // 8 bits per param for element count of 1 
            // ctxtEntityId size 16 bits
            this._targetScriptCostForParameterInfoBitstream = parameters.Sum(x => (x.ElementCount * x.Properties.SizeInBits) + 16);

            throw new InvalidOperationException(
                $"The DFU script opcode {this.Opcode} has bugs and should not be used. A v1a replacement is pending.");
        }

        /// <summary>
        /// The length of this script element in bytes.
        /// </summary>
        public int Length
        {
            get
            {
                // For example, four parameters give 1 + 2 + 1 + 4 * 2 = 12 bytes.
                return
                    // Opcode
                    1

                    // Context ID
                    + 2

                    // Parameter count
                    + 1

                    // Data
                    + (2 * this._parameterIdsToSave.Count);
            }
        }


        // <inheritdoc />
        public DfuGetScriptOpcodes Opcode => DfuGetScriptOpcodes.ScriptSaveParametersV1;

        // <inheritdoc />
        public int ContextOrFileId => this._contextId;

        // <inheritdoc />
        public int? GroupId => null;

        // <inheritdoc />
        public int? LogicalParameterId => null;

        // <inheritdoc />
        public int EstimatedTargetScriptSizeInBytes => 4 + (int)((7.0 + this._targetScriptCostForParameterInfoBitstream) / 8.0);

        /// <inheritdoc />
        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            targetArray.ThrowIfNull(nameof(targetArray));
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - this.Length);

            var i = targetIndex;

            // Opcode
            targetArray[i++] = (byte) this.Opcode;

            byte[] bytes;

            bytes = this._contextId.ToBigEndianBytes(2);

            Array.Copy(bytes, 0, targetArray, i, bytes.Length);

            i += 2;

            // This single count byte is bounded by the check in the constructor.
            targetArray[i++] = (byte) this._parameterIdsToSave.Count;

            foreach (var id in this._parameterIdsToSave)
            {
                // Each parameter ID is written as two bytes, most significant first.
                bytes = id.ToBigEndianBytes(2);

                Array.Copy(bytes, 0, targetArray, i, bytes.Length);

                i += 2;
            }
        }


        /// <summary>
        /// The parameters to save as part of an update delivered with this instance.
        /// </summary>
        private readonly IReadOnlyCollection<int> _parameterIdsToSave;

        /// <summary>
        /// The estimated cost in bits of the parameter information in the target script.
        /// </summary>
        private readonly int _targetScriptCostForParameterInfoBitstream;

        /// <summary>
        /// The identifier of the context containing the parameters to save.
        /// </summary>
        private readonly int _contextId;
    }
}
