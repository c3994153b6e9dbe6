/*
 * Contract for reading the multimodal status as MultimodalStatusFlags, with no arguments required.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetStatusV1 instead.")]
    public interface IMultimodalReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<MultimodalStatusFlags> ReadMultimodalStatusAsync();
    }
}
