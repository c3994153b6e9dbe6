namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.Threading.Tasks;

    using PRINOZO.FCP.Programmers.Connection;

    /// <summary>
    /// A wired connection to the chip's debug port that can also read the chip's two status bytes.
    /// </summary>
    public interface IEzairoDeviceConnection : IWiredDeviceConnection
    {
        EzairoStatus ReceiveEzairoStatus();

        Task<EzairoStatus> ReceiveEzairoStatusAsync();
    }
}
