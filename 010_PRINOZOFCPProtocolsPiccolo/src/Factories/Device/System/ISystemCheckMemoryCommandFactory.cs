/*
 * Factory contract for a command built from a memory identifier, an unsigned start address and an
 * unsigned length, whose result is a 16-bit unsigned value.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CheckMemoryV1 instead.")]
    public interface ISystemCheckMemoryCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ushort> CreateCommand(MemoryIdentifier memory, uint address, uint length);
    }
}
