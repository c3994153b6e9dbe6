/*
 * Factory contract for a parameterless command whose result is a named tuple of two TimeSpans,
 * Idle first and Locked second.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetProgrammingModeTimeoutV1 instead.")]
    public interface ISystemReadProgrammingModeTimeoutCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<(TimeSpan Idle, TimeSpan Locked)> CreateCommand();
    }
}
