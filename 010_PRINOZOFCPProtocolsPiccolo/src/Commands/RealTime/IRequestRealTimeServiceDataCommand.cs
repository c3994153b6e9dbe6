/*
 * Declares a command with one parameterless asynchronous method that requests real-time service
 * data as streaming-mode responses.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.RealTime
{
    [System.Obsolete("Use myPiccoloProtocol.Services.RealTime.RequestDataV1 instead.")]
    public interface IRequestRealTimeServiceDataCommand :
        IHasCommandCode,
        IHasCapabilityBit
    {
        Task RequestRealTimeServiceStreamingModeResponsesAsync();
    }
}
