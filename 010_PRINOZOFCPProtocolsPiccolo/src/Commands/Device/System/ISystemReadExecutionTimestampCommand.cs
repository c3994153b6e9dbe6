/*
 * Declares an obsolete async command that returns the execution timestamp as a TimeSpan rather
 * than as a raw count.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetTimestampV1 instead.")]
    public interface ISystemReadExecutionTimestampCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<TimeSpan> ReadExecutionTimestampAsync();
    }
}
