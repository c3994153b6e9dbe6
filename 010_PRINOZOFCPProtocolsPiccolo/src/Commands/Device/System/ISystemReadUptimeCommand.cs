/*
 * Declares an obsolete async command that returns the uptime as a TimeSpan, with no arguments.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetUpTimeV1 instead.")]
    public interface ISystemReadUptimeCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<TimeSpan> ReadUptimeAsync();
    }
}
