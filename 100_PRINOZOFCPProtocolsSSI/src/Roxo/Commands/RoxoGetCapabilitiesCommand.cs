/*
 * Reads the device capabilities through the SSI base command, rebuilding the capability bits from
 * a byte order where each byte pair is swapped.
 */
namespace PRINOZO.FCP.Protocols.SSI.Roxo.Commands
{
    using System.Collections.Generic;
    using FCP.Protocols.SSI.Wired;
    using FCP.Protocols.SSI.Wired.Commands.Implementations;

    public class RoxoGetCapabilitiesCommand : SsiGetCapabilitiesCommand
    {
        public RoxoGetCapabilitiesCommand(Dictionary<ulong, Capability> bitFlagToCapabilityDictionary) 
            : base(6, bitFlagToCapabilityDictionary){}

        protected override ulong TranslateCapabilitiesBufferIntoUnsignedLong(byte[] capabilitiesBuffer)
        {
            // Bytes 12 34 56 78 give 0x34 + (0x12 << 8) + (0x78 << 16) + (0x56 << 24) =
            // 0x56781234; bytes past the fourth are not used.
            return capabilitiesBuffer[1] + ((ulong) capabilitiesBuffer[0] << 8) + ((ulong) capabilitiesBuffer[3] << 16) + ((ulong) capabilitiesBuffer[2] << 24);
        }
    }
}
