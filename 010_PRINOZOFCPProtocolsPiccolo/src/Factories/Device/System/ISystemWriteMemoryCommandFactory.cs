/*
 * Factory contract whose CreateCommands returns a sequence of INullResponse commands rather than
 * one, for a memory identifier, start address and indexed read-only byte list, so one write may
 * become several commands.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteMemoryV1 instead.")]
    public interface ISystemWriteMemoryCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IEnumerable<IPiccoloCommand<INullResponse>> CreateCommands(MemoryIdentifier memory, uint address, IReadOnlyList<byte> data);
    }
}
