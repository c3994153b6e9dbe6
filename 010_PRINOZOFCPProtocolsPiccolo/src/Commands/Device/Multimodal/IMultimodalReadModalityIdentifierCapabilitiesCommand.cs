/*
 * Contract for reading which modality identifiers the device supports. The result is a set of
 * integers, so each identifier appears once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetModalityIdentifierCapabilitiesV1 instead.")]
    public interface IMultimodalReadModalityIdentifierCapabilitiesCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadModalityIdentifierCapabilitiesAsync();
    }
}
