namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    using System;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    /// <summary>
    /// Represents a parameter script element that can be referenced by ID.
    /// </summary>
    public abstract class ParameterScriptByIdElement : IParameterScriptByIdElement, IHasEstimatedTargetScriptSize
    {
        /// <summary>
        /// Gets the length of the data bytes returned by this element.
        /// </summary>
        /// <returns>The element's data bytes length.</returns>
        public abstract int Length { get; }

        /// <summary>
        /// Gets the estimated script size in bytes that this parameter script element will occupy in a target script when included in it.
        /// </summary>
        /// <returns>This element's estimated size in bytes in a target script.</returns>
        public abstract int EstimatedTargetScriptSizeInBytes { get; }

        /// <inheritdoc cref="WriteScriptElementDataBytesToArray(byte[], int)"/>
        /// <param name="targetArray">The array that's being same as in <see cref="WriteScriptElementDataBytesToArray(byte[], int)"/>, but guaranteed valid.</param>
        /// <param name="targetIndex">The index in the target array that this element's data should be written to, but guaranteed to be valid.</param>
        protected abstract void FillTargetArrayWithScriptElementBytes(byte[] targetArray, int targetIndex);

        /// <summary>
        /// Gets the element index.
        /// </summary>
        protected int? ElementIndex { get; }

        /// <summary>
        /// Gets the element count.
        /// </summary>
        protected int? ElementCount { get; }

        /// <summary>
        /// Gets the log.
        /// </summary>
        protected ICategorizedLogger Log { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterScriptByIdElement"/>
        /// class.
        /// </summary>
        /// <param name="log">A logger.</param>
        /// <param name="scriptOpcode">The script element opcode. Supported script element opcodes:
        /// <list type="bullet">
        ///     <item><description><see cref="DfuGetScriptOpcodes.FCGetContextObject"/></description></item>
        ///     <item><description><see cref="DfuGetScriptOpcodes.FCGetContextObjectArray"/></description></item>
        ///     <item><description><see cref="DfuGetScriptOpcodes.FCGetContextObjectArrayElement"/></description></item>
        /// </list>
        /// OPCODES NOT SUPPORTED, BUT COULD LATER AS NEEDED: GetObjectByIDList, GetObjectArrayRange, GetObjectListElement, GetObjectListElementRange, GetObjectArrayElement, GetObjectArrayElementRange.
        /// </param>
        /// <param name="contextIdentifier">The parameter ID to retrieve data for, between 0 and 65535.</param>
        /// <param name="groupId">If <see cref="DfuGetScriptOpcodes.FCGetContextObject"/> is specified, the value to use for the descendant group ID.</param>
        /// <param name="parameterId">If <see cref="DfuGetScriptOpcodes.FCGetContextObject"/> or <see cref="DfuGetScriptOpcodes.FCGetContextObjectArray"/> or <see cref="DfuGetScriptOpcodes.FCGetContextObjectArrayElement"/> is specified, the descendant entity ID.</param>
        /// <param name="elementIndex">If <see cref="DfuGetScriptOpcodes.FCGetContextObjectArrayElement"/> is specified, the element index, between 0 and 65535.</param>
        /// <param name="elementCount">If <see cref="DfuGetScriptOpcodes.FCGetContextObjectArray"/> or <see cref="DfuGetScriptOpcodes.FCGetContextObjectArrayElement"/> is specified, the number of elements to return if using an array opcode, between 0 and 65535.</param>
        /// <exception cref="ArgumentNullException"><paramref name="log"/> was <see langword="null"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Expected value range failed validation.</exception>
        protected ParameterScriptByIdElement(DfuGetScriptOpcodes scriptOpcode, int contextIdentifier, ICategorizedLogger log, int? groupId = null, int? parameterId = null, int? elementIndex = null, int? elementCount = null)
        {
            // A cast integer that is not a defined opcode is rejected here. A defined opcode that
            // is not one of the supported ones still gets through at this point.
            if (!Enum.IsDefined(typeof(DfuGetScriptOpcodes), scriptOpcode))
            {
                throw new ArgumentOutOfRangeException(nameof(scriptOpcode), $"{scriptOpcode} is not a defined enumeration value for {typeof(DfuGetScriptOpcodes).Name}");
            }

            this.Opcode = scriptOpcode;
            // Each optional ID is range-checked only when it has a value; null is stored as is.
            // Whether an ID is required depends on the opcode, and that is only enforced later
            // when the bytes are built.
            this.GroupId = groupId?.ThrowIfOutOfBounds(nameof(groupId), 0, 65535);
            // Every ID is limited to 0..65535 because each one is later packed into 16 bits.
            this.ContextOrFileId = contextIdentifier.ThrowIfOutOfBounds(nameof(contextIdentifier), 0, 65535);
            this.LogicalParameterId = parameterId?.ThrowIfOutOfBounds(nameof(parameterId), 0, 65535);
            this.ElementIndex = elementIndex?.ThrowIfOutOfBounds(nameof(elementIndex), 0, 65535);
            this.ElementCount = elementCount?.ThrowIfOutOfBounds(nameof(elementCount), 0, 65535);

            // The logger is checked last, so a null log is reported only after all the range
            // checks have passed.
            this.Log = log.ThrowIfNull(nameof(log));
        }

        /// <inheritdoc/>
        public DfuGetScriptOpcodes Opcode { get; }

        /// <inheritdoc/>
        public int ContextOrFileId { get; }

        /// <inheritdoc/>
        public int? GroupId { get; }

        /// <inheritdoc/>
        public int? LogicalParameterId { get; }

        /// <inheritdoc/>
        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            // Public entry point: the buffer and index are checked here so that
            // FillTargetArrayWithScriptElementBytes can assume both are valid and skip its own
            // checks.
            targetArray.ThrowIfNull(nameof(targetArray));
            // The upper bound is the buffer length minus Length, so the element's bytes always end
            // inside the array. If Length is larger than the buffer, the upper bound goes negative
            // and every index is rejected.
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - this.Length);

            // Subclasses must write exactly Length bytes starting at targetIndex; the range check
            // above only covers that many.
            this.FillTargetArrayWithScriptElementBytes(targetArray, targetIndex);
        }

        /// <summary>
        /// Gets the context ID (most significant 16 bits or 2 bytes) plus the entity ID (least significant 16 bits or 2 bytes) as a single big-endian ordered array of 4 bytes.
        /// </summary>
        /// <returns>Elements of such an array with <see cref="ContextOrFileId"/> and <see cref="LogicalParameterId"/> or <see cref="GroupId"/> (depending on <see cref="Opcode"/>).</returns>
        protected byte[] GetContextAndDescendantEntityIdInBigEndianByteOrdering()
        {
            /* DFU elements that don't support descendants (i.e. 'object' elements: FCGetContextObject and FCGetGetObject) have Context ID and Entity (Data) ID bytes whereas
            DFU elements that support descendutants (all others) have Context ID and Entity (Context) ID bytes
            The Entity ID is expected to be big endian so that's the same byte order in which we need to emit it */
            int descendantEntityId = this.Opcode == DfuGetScriptOpcodes.ScriptSaveGroupV1 ? this.GroupId.ThrowIfHasNoValue(nameof(this.GroupId)) : this.LogicalParameterId.ThrowIfHasNoValue(nameof(this.LogicalParameterId));
            // Packs the context ID into the high 16 bits and the entity ID into the low 16 bits,
            // then emits 4 bytes big-endian. For example, context 0x0102 with entity 0x0304 gives
            // 0x01020304, written as bytes 01 02 03 04. The ushort casts keep each half to 16
            // bits, and the uint cast keeps the shift from going negative when the context ID is
            // 0x8000 or higher.
            return (((uint)(ushort)this.ContextOrFileId << 16) + (ushort)descendantEntityId).ToBigEndianBytes(4); // Protocol element details PLUS DFU implementation details on descendants handling
        }
    }
}
