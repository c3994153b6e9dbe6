/*
 * Contract for reading the multimodal service's supported command codes, returned as a set of
 * integers with one per code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetCapabilitiesV1 instead.")]
    public interface IReadMultimodalCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> GetCapabilitiesAsync();
    }
}
