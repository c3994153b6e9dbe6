/*
 * Wraps a ready-made byte sequence as one parameter script element, pairing it with a
 * caller-supplied opcode and an estimated size on the target. Only the stored bytes are ever
 * written out: WriteScriptElementDataBytesToArray checks the destination and start position, then
 * copies them. Opcode is only reported, through the property and ToString.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements
{
    /// <summary>
    /// This represents script data that is prepopulated with an opcode and it's data.
    /// This is useful for abstracting out some opcode combinations where the Opcode is obfusticated.
    /// </summary>
    public class ArbitraryParameterScriptOpcodeAndDataScriptElement : IParameterScriptElement, IHasEstimatedTargetScriptSize
    {
        private readonly byte[] _scriptOpcodeAndArguments;

        public int Length => _scriptOpcodeAndArguments.Length;

        public DfuGetScriptOpcodes Opcode { get; }

        public int EstimatedTargetScriptSizeInBytes { get; }

        public ArbitraryParameterScriptOpcodeAndDataScriptElement(DfuGetScriptOpcodes scriptOpcode, byte[] scriptData, int? estimatedTargetScriptSizeInBytes = null)
        {
            _scriptOpcodeAndArguments = ObjectExtensions.ThrowIfNull(scriptData, nameof(scriptData));
            Opcode = scriptOpcode;
            // Without an estimate the byte count is used, so 5 bytes of script data give an
            // estimated target size of 5.
            EstimatedTargetScriptSizeInBytes = estimatedTargetScriptSizeInBytes ?? _scriptOpcodeAndArguments.Length;
        }

        public void WriteScriptElementDataBytesToArray(byte[] targetArray, int targetIndex)
        {
            targetArray.ThrowIfNull(nameof(targetArray));
            targetArray.Length.ThrowIfLessThan(nameof(targetArray), _scriptOpcodeAndArguments.Length);
            // The start must leave room for every byte: copying 4 bytes into a 10-byte array
            // allows a start of at most 6.
            targetIndex.ThrowIfOutOfBounds(nameof(targetIndex), 0, targetArray.Length - _scriptOpcodeAndArguments.Length);

            Array.Copy(_scriptOpcodeAndArguments, 0, targetArray, targetIndex, _scriptOpcodeAndArguments.Length);
        }

        public override string ToString() => $"Opcode: {this.Opcode}, Length: {this.Length}, Target Script Length: {this.EstimatedTargetScriptSizeInBytes}{Environment.NewLine}\tBytes: {this._scriptOpcodeAndArguments?.ToHexString(" ")}";
    }
}
