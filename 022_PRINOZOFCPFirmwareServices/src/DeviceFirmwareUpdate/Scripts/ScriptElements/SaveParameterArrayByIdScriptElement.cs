using System;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <inheritdoc />
    public class SaveParameterArrayByIdScriptElement : ParameterScriptByIdElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveParameterArrayByIdScriptElement"/>
        /// class with the given values.
        /// </summary>
        /// <param name="contextId">The ID of the context that holds the parameter to preserve in the update.</param>
        /// <param name="groupId">The ID of the group that holds the parameter to preserve in the update.</param>
        /// <param name="parameterId">The ID of the parameter to preserve during the update.</param>
        /// <param name="log">The logger to use for logging.</param>
        /// <param name="elementIndex">The index of the first element to save.</param>
        /// <param name="elementCount">The quantity of elements (starting at <paramref name="elementIndex"/>) to save.</param>
        /// <param name="elementBitWidth">The number of bits per element.</param>
        public SaveParameterArrayByIdScriptElement(int contextId, int groupId, int parameterId, ICategorizedLogger log, int elementIndex, int elementCount, int elementBitWidth)
            : base(DfuGetScriptOpcodes.ScriptSaveParameterArrayV1, contextId, log, groupId, parameterId, elementIndex, elementCount)
        {
            // The element's bytes are the serialized read-array command, built once here and
            // reused on every write.
            IReadParameterArrayByIdCommandFactory commandFactory = new ReadParameterArrayByIdCommandFactory();

            // The casts keep only the low 16 bits of the context and parameter IDs.
            var command = commandFactory.CreateReadParameterByIdAsIntArrayCommand((ushort)this.ContextOrFileId,
                (ushort)this.LogicalParameterId.Value, elementIndex, elementCount);

            // The command bytes are copied into an array, so Length stays fixed for the life of
            // the element.
            this._commandBytes = command.CommandBytes.ToArray();
            this._elementBitWidth = elementBitWidth;
        }

        /// <inheritdoc />
        public override int Length => this._commandBytes.Length;

        /// <inheritdoc />
        public override int EstimatedTargetScriptSizeInBytes =>
            11 // DFU Script can have up to 11 bytes overhead around the array saving bytes when saving a subset of the parameter's data.
            + ((7 + (this.ElementCount.Value * this._elementBitWidth)) / 8);

        protected override void FillTargetArrayWithScriptElementBytes(byte[] targetArray, int targetIndex)
        {
            // The whole command is copied as is. Its length is the same value that Length reports.
            Array.Copy(this._commandBytes, 0, targetArray, targetIndex, this._commandBytes.Length);
        }

        /// <summary>
        /// The description of the parameter data to save in this classe's serialized form.
        /// </summary>
        private readonly byte[] _commandBytes;

        /// <summary>
        /// The bit-width of the individual data elements to save at the specified logical parameter.
        /// </summary>
        private readonly int _elementBitWidth;
    }
}
