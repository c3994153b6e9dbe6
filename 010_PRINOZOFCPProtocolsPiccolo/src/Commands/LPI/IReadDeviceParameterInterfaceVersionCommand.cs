/*
 * Declares an obsolete async read of the logical parameter interface version; the forceRead
 * argument defaults to false when omitted.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.LPI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetVersionV1 instead.")]
    public interface IReadDeviceParameterInterfaceVersionCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ILogicalParameterInterfaceVersion> GetDeviceLogicalParameterInterfaceVersionAsync(bool forceRead = false);
    }
}
