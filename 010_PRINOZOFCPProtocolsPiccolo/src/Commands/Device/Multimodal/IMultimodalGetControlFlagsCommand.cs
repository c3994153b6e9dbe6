/*
 * Contract for reading the multimodal service's control flags as a single MultimodalControlFlags
 * value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetControlFlagsV1 instead.")]
    public interface IMultimodalGetControlFlagsCommand : IHasCapabilityBit, IHasCommandCode
    {
        Task<MultimodalControlFlags> GetControlFlagsAsync();
    }
}
