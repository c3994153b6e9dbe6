/*
 * Contract for running the multimodal no-operation command. It has no arguments and no result, so
 * callers only await it.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.NoOpV1 instead.")]
    public interface IMultimodalNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunNmfiNoOperationCommandAsync();
    }
}
