namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.Threading.Tasks;

    /// <summary>
    /// Locks or unlocks access to the DSP's memory.
    /// </summary>
    public interface IDspSecurityModeCommand
    {
        bool IsMemoryAccessAllowed { get; }

        Task AllowMemoryAccessAsync(bool allow);
    }
}
