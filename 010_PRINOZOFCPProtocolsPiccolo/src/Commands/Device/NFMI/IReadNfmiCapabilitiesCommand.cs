/*
 * Contract for reading NFMI supported command codes, returned as a set of integers with one per
 * code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetCapabilitiesV1 instead.")]
    public interface IReadNfmiCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> GetCapabilitiesAsync();
    }
}
