/*
 * Declares an obsolete async command whose single method, ResetExecutionTimeoutAsync, takes no
 * arguments and returns no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetTimestampV1 instead.")]
    public interface ISystemResetExecutionTimestampCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ResetExecutionTimeoutAsync();
    }
}
