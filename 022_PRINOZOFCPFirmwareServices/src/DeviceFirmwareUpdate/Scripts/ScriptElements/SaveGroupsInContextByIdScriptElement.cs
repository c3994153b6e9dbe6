using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// Represents a device firmware update instruction to preserve all parameters in a context if they belong
    /// to groups whose IDs match the group IDs included in the update script element.
    /// </summary>
    public class SaveGroupsInContextByIdScriptElement : IParameterScriptByIdElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveGroupsInContextByIdScriptElement"/>
        /// with the given values.
        /// </summary>
        /// <param name="contextId">The identifier for the context that contains the groups in question.</param>
        /// <param name="groupIds">
        /// The identifiers for the groups in the context that should be preserved.
        /// </param>
        public SaveGroupsInContextByIdScriptElement(int contextId, params int[] groupIds)
        {
            // The context ID is written as two bytes, so it is limited to 0 to 65535.
            this._contextId = contextId.ThrowIfOutOfBounds(nameof(contextId), 0, ushort.MaxValue);

            groupIds.ThrowIfNullOrEmpty(nameof(groupIds));

            // Each group ID is also written as two bytes, so negative values and values above
            // 65535 are rejected.
            if (groupIds.Any(x => x > ushort.MaxValue | x < 0))
            {
                throw new ArgumentOutOfRangeException(nameof(groupIds), $"The maximum value of a group id is {ushort.MaxValue} and the minimum value is 0.");
            }

            // The group count is written as a single byte, which caps one element at 255 groups.
            if (groupIds.Length > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(groupIds), $"{nameof(groupIds)} has a length of {groupIds.Length}, which exceeds the maximum count of groups that can be preserved with a single instance of this script element.");
            }

            // The array is kept by reference, so changes the caller makes to it afterwards are
            // written out.
            this._groupIds = groupIds;
        }

        /// <summary>
        /// The length of this script element in bytes.
        /// </summary>
        public int Length
        {
            get
            {
                // For example, three groups give 1 + 2 + 1 + 3 * 2 = 10 bytes.
                return
                    // Opcode
                    1

                    // Context ID
                    + 2

                    // Group Count
                    + 1

                    // List of the groups to preserve within the context being preserved.
                    + 2 * this._groupIds.Length;
            }
        }


        // <inheritdoc />
        public DfuGetScriptOpcodes Opcode => DfuGetScriptOpcodes.ScriptSaveGroupsV1;

        // <inheritdoc />
        public int ContextOrFileId => this._contextId;

        // <inheritdoc />
        public int? GroupId => null;

        // <inheritdoc />
        public int? LogicalParameterId => null;

        // <inheritdoc />
        public int EstimatedTargetScriptSizeInBytes => 4 + 5 * this._groupIds.Length; // The five bytes comes from script element (3) and bitpackable element bits (2)

        /// <inheritdoc />
        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            targetArray.ThrowIfNull(nameof(targetArray));
            // Length depends on the group count, so the bounds check covers the whole
            // variable-length list.
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - this.Length);

            var i = targetIndex;

            // Opcode
            targetArray[i++] = (byte) this.Opcode;

            byte[] bytes;

            bytes = this._contextId.ToBigEndianBytes(2);

            Array.Copy(bytes, 0, targetArray, i, bytes.Length);

            i += 2;

            // This single count byte is bounded by the length check in the constructor.
            targetArray[i++] = (byte)this._groupIds.Length;

            // The list of group IDs
            foreach (var groupId in this._groupIds)
            {
                // Each ID becomes exactly two bytes, most significant first, which matches the 2 *
                // count in Length.
                bytes = groupId.ToBigEndianBytes(2);

                Array.Copy(bytes, 0, targetArray, i, bytes.Length);

                i += 2;
            }
        }

        /// <summary>
        /// The identifiers of the groups to preserve within the context.
        /// </summary>
        private readonly int[] _groupIds;

        /// <summary>
        /// The identifier of the context containing the groups to preserve.
        /// </summary>
        private readonly int _contextId;
    }
}
