using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    /// <summary>
    /// Starts real-time data; the matching stop call is in IAudioStopRealTimeDataCommand.
    /// </summary>
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartRealTimeDataV1 instead.")]
    public interface IAudioStartRealTimeDataCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StartRealTimeDataAsync();
    }
}
