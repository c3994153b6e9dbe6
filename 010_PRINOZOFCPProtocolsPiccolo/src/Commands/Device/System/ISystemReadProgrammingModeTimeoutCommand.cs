/*
 * Declares an obsolete async command that returns two named TimeSpan values at once: the
 * programming mode timeout and the long mode timeout.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetProgrammingModeTimeoutV1 instead.")]
    public interface ISystemReadProgrammingModeTimeoutCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<(TimeSpan ProgrammingModeTimeout, TimeSpan LongModeTimeout)> ReadProgrammingModeTimeoutAsync();
    }
}
