/*
 * Declares an obsolete async command that resets the data log, taking no arguments and returning
 * no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetDataLogV1 instead.")]
    public interface ISystemResetDataLogCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ResetDataLogAsync();
    }
}
