using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents the instruction to transfer the context associated with the specified file ID of the specified file type.
    /// </summary>
    public class SaveFileByIdScriptElement : IParameterScriptByIdElement, IHasFileTypeId
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveFileByIdScriptElement"/>
        /// with the given values.
        /// </summary>
        /// <param name="fileId">The identifier of the file to preserve.</param>
        /// <param name="fileExtensionId">
        /// The identifier of the type of file to preserve.
        /// Example values are .vec (vector file) and .snap (snapshot file).
        /// </param>
        public SaveFileByIdScriptElement(int fileId, FileTypeIds fileExtensionId)
        {
            // These limits match the wire widths: one byte for the file type and two bytes for the
            // file ID.
            const byte unsignedByteMinValue = byte.MinValue;
            const byte unsignedByteMaxValue = byte.MaxValue;
            const ushort unsignedShortMinValue = ushort.MinValue;
            const ushort unsignedShortMaxValue = ushort.MaxValue;

            // The file type is written as one byte below, so only values from 0 to 255 are
            // accepted.
            this.FileTypeId = (FileTypeIds)((int)fileExtensionId).ThrowIfOutOfBounds(nameof(fileExtensionId), unsignedByteMinValue, unsignedByteMaxValue);
            // The file ID is written as two bytes, so it must lie between 0 and 65535.
            this.ContextOrFileId = fileId.ThrowIfOutOfBounds(nameof(fileId), unsignedShortMinValue, unsignedShortMaxValue);
        }

        /// <summary>
        /// The length of this script element in bytes.
        /// </summary>
        public int Length => sizeof(byte) // Opcode
                             + sizeof(byte) // reserved usage in V2 byte
                             + 2 // Two bytes for the file ID.
                             + sizeof(byte); // File type ID
               

        // <inheritdoc />
        public int ContextOrFileId { get; }

        // <inheritdoc />
        public int? GroupId => null;

        // <inheritdoc />
        public int? LogicalParameterId => null;

        // <inheritdoc />
        public int EstimatedTargetScriptSizeInBytes => this.Length;

        // <inheritdoc />
        public FileTypeIds FileTypeId { get; }
        
        // <inheritdoc />
        public DfuGetScriptOpcodes Opcode => DfuGetScriptOpcodes.ScriptSaveContextV1;

        /// <inheritdoc />
        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            targetArray.ThrowIfNull(nameof(targetArray));
            // Length is a fixed 5 bytes: opcode, reserved byte, two ID bytes and the type byte.
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - this.Length);

            const int contextIdFileLength = 2;

            var i = targetIndex;

            targetArray[i++] = (byte)this.Opcode;

            // The reserved byte is always written as zero, whichever opcode version reads it.
            targetArray[i++] = 0; // This is present in the V2 version of the script opcode and will be ignored otherwise.

            // The ID is encoded as four bytes and only the low two are copied. The range check
            // above keeps the dropped high bytes zero; for example, 0x1234 gives 00 00 12 34, and
            // 12 34 is copied.
            var contextIdBytes = this.ContextOrFileId.ToBigEndianBytes(sizeof(int));

            Array.Copy(contextIdBytes, contextIdBytes.Length - contextIdFileLength, targetArray, i, contextIdFileLength);

            i += contextIdFileLength;

            targetArray[i++] = (byte) this.FileTypeId;
        }
    }
}
