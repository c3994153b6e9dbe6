/*
 * Command contract that plays a demo indicator numberOfTimesToPlay times; the task completes
 * without a result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartIndicatorV1 instead.")]
    public interface IAudioStartIndicatorCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task PlayDemoIndicatorAsync(int numberOfTimesToPlay);
    }
}
