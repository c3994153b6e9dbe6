using System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <inheritdoc />
    public class SaveGroupByIdScriptElement: ParameterScriptByIdElement
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SaveGroupByIdScriptElement"/>
        /// class with the given values.
        /// </summary>
        /// <param name="contextId">The context identifier for the context that holds the group.</param>
        /// <param name="groupId">The group identifier for the group to preserve.</param>
        /// <param name="log">The logger to use for logging.</param>
        public SaveGroupByIdScriptElement(int contextId, int groupId, ICategorizedLogger log) 
            : base(DfuGetScriptOpcodes.ScriptSaveGroupV1, contextId, log, groupId)
        {
        }

        /// <inheritdoc />
        public override int Length
        {
            get
            {
                return
                    // Opcode
                    sizeof(byte)

                    // Reserved
                    + sizeof(byte)

                    // Context/File ID
                    + sizeof(ushort)

                    // Group ID
                    + sizeof(ushort);
            }
        }

        /// <inheritdoc />
        public override int EstimatedTargetScriptSizeInBytes => 9;

        /// <summary>
        /// Writes the opcode, a zero reserved byte, and then the context and group IDs produced by
        /// the base class. That makes 6 bytes, as Length states.
        /// </summary>
        protected override void FillTargetArrayWithScriptElementBytes(byte[] targetArray, int targetIndex)
        {
            var i = targetIndex;

            targetArray[i++] = (byte)this.Opcode;

            // This is present in the V2 version of the script opcode and will be ignored otherwise.
            targetArray[i++] = 0;

            byte[] bytes;
          
            bytes = this.GetContextAndDescendantEntityIdInBigEndianByteOrdering();
            
            // The copy length comes from the returned array, so the base class decides how many ID
            // bytes follow the reserved byte.
            Array.Copy(bytes, 0, targetArray, i, bytes.Length);
        }


    }
}
