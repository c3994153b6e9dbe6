/*
 * Factory contract for a command taking an int memory index; it returns the non-generic
 * IPiccoloCommand, so no typed result is declared.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReinitV1 instead.")]
    public interface ISystemReinitializeCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand CreateCommand(int memoryIndex);
    }
}
