/*
 * Factory contract for a parameterless command whose result is a TimeSpan; it carries
 * IHasCommandCode and IHasCapabilityBit as well.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetTimestampV1 instead.")]
    public interface ISystemReadExecutionTimestampCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<TimeSpan> CreateCommand();
    }
}
