/*
 * Declares an obsolete async status read that returns SystemStatusFlags, a byte-sized flags enum,
 * so callers test single bits with HasFlag or masks.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetStatusV1 instead.")]
    public interface ISystemReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<SystemStatusFlags> ReadSystemSubCommandStatusAsync();
    }
}
