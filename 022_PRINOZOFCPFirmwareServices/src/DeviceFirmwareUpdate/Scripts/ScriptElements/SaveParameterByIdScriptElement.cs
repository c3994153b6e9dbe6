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
    public class SaveParameterByIdScriptElement : ParameterScriptByIdElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveParameterByIdScriptElement"/>
        /// class with the given values.
        /// </summary>
        /// <param name="contextId">The ID of the context that holds the parameter to preserve in the update.</param>
        /// <param name="groupId">The ID of the group that holds the parameter to preserve in the update.</param>
        /// <param name="parameterId">The ID of the parameter to preserve during the update.</param>
        /// <param name="log">The logger to use for logging.</param>
        public SaveParameterByIdScriptElement(int contextId, int groupId, int parameterId, ICategorizedLogger log)
            : base(DfuGetScriptOpcodes.ScriptSaveParameterV1, contextId, log, groupId, parameterId, 0, 1)
        {
            // The bytes are the serialized read-by-ID command, built once in the constructor.
            IReadParameterByIdCommandFactory commandFactory = new ReadParameterByIdCommandFactory();

            // The casts keep only the low 16 bits of the context and parameter IDs.
            var command = commandFactory.CreateReadParameterByIdAsDoubleCommand((ushort)this.ContextOrFileId,
                (ushort) this.LogicalParameterId.Value);

            this._commandBytes = command.CommandBytes.ToArray();
        }

        /// <inheritdoc />
        public override int Length => this._commandBytes.Length;

        /// <inheritdoc />
        public override int EstimatedTargetScriptSizeInBytes => 10;


        protected override void FillTargetArrayWithScriptElementBytes(byte[] targetArray, int targetIndex)
        {
            // The cached command bytes are copied unchanged. Their count equals Length.
            Array.Copy(this._commandBytes, 0, targetArray, targetIndex, this._commandBytes.Length);
        }

        /// <summary>
        /// The description of the parameter data to save in this classe's serialized form.
        /// </summary>
        private readonly byte[] _commandBytes;
    }
}
