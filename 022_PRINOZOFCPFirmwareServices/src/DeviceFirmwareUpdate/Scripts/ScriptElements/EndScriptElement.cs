/*
 * Terminates a parameter script with one byte, the ScriptEndV1 opcode, which is also its length
 * and its estimated target size.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    class EndScriptElement : IParameterScriptElement, IHasEstimatedTargetScriptSize
    {
        public int Length => 1;

        public DfuGetScriptOpcodes Opcode => DfuGetScriptOpcodes.ScriptEndV1;

        public int EstimatedTargetScriptSizeInBytes => 1;

        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            // No bounds check here; an index outside the array throws IndexOutOfRangeException
            // from the runtime.
            targetArray[targetIndex] = (byte)this.Opcode;
        }

        public override string ToString() => $"Opcode: {this.Opcode}, Length: {this.Length}, Target Script Length: {this.EstimatedTargetScriptSizeInBytes}{Environment.NewLine}\tBytes: {(byte)this.Opcode}";
    }
}
