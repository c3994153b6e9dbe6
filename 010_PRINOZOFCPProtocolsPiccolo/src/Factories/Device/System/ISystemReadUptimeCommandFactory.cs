/*
 * Factory contract for a parameterless command yielding a TimeSpan; it lists IHasCapabilityBit
 * before IHasCommandCode, which changes nothing in C#.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetUpTimeV1 instead.")]
    public interface ISystemReadUptimeCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        IPiccoloCommand<TimeSpan> CreateCommand();
    }
}
