/*
 * Command contract that returns the set of file system command codes the device reports as
 * supported.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetCapabilitiesV1 instead.")]
    public interface IReadFileSystemCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedCommandCodesAsync();
    }
}
