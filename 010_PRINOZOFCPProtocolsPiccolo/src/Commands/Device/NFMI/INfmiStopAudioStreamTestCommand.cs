/*
 * Contract for stopping a running NFMI audio stream test. It pairs with
 * INfmiStartAudioStreamTestCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StopAudioStreamTestV1 instead.")]
    public interface INfmiStopAudioStreamTestCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StopAudioStreamTestAsync();
    }
}
