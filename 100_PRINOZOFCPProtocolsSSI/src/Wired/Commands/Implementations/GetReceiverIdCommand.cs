/*
 * Reads a receiver identifier with a one-byte slave command that expects three bytes back, and
 * unpacks two 9-bit values from them into a ReceiverId. The command reports itself available only
 * when the capability set contains GetReceiverId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class GetReceiverIdCommand : IGetReceiverIdCommand, ICapabilityDependentCommand
    {
        public static readonly byte GetResistiveIdCommandCode = 0x12;

        [NeedsDependency]
        private readonly PRINOZO.FCP.Protocols.Commands.ICanProcessSlaveCommand _processor = null;

        public virtual ReceiverId GetReceiverId()
        {
            byte[] result = this._processor.ProcessSlaveCommand(new byte[] { GetResistiveIdCommandCode }, 0x3);

            if (result == null || result.Length != 0x3)
            {
                throw new System.IO.InvalidDataException("GetReceiverIdCommand: data returned from the device was not in the correct format.");
            }

            result = result.Concat(new byte[] { 0x0 }).ToArray();

            if (!BitConverter.IsLittleEndian)
            {
                result = result.Reverse().ToArray();
            }
            // On a little-endian host, VarHi is the low 9 bits of the 24-bit value b0 b1 b2 and
            // VarLo the next 9 bits, while the top 6 bits of b0 are dropped. For bytes 12 34 56,
            // VarHi = 0x3456 & 0x1FF = 0x056 and VarLo = (0x1A + 0x900) & 0x1FF = 0x11A.
            int VarHi = ((result[2] + (result[1] << 0x8)) & 0x1FF);
            int VarLo = (((result[1] >> 0x1) + (result[0] << 0x7)) & 0x1FF);

            return new ReceiverId(VarHi, VarLo);
        }

        public bool IsCommandAvailableForCapabilities([NotNull] HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.GetReceiverId);
        }
    }
}
