using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// This interface is an unfortunately shared command intended to control
  /// the preset switch behavior of the firmware.  This should only really
  /// be used with firmware which is still in parameter memory-driven systems.
  /// </summary>
  public interface IRefreshMemoryCommand : ILegacyRefreshMemoryCommand
  {
    /// <summary>
    /// Overload that also sets how volume is treated during the refresh.
    /// </summary>
    Task RefreshMemoryAsync(int index, VolumeResetOption volumeResetOption);
    /// <summary>
    /// The volume reset option applies to the current memory.
    /// </summary>
    Task RefreshCurrentMemoryAsync(VolumeResetOption volumeResetOption);
  }

  /// <summary>
  /// The volume reset options available to change during memory refresh
  /// </summary>
  public enum VolumeResetOption : byte
  {
    /// <summary>
    /// Values are byte-sized. ConfiguredByParameter leaves the volume behaviour to the device
    /// parameters.
    /// </summary>
    ConfiguredByParameter = 0x00,
    /// <summary>
    /// Always resets the volume level on refresh.
    /// </summary>
    ForceResetLevel = 0x01,
    /// <summary>
    /// Always keeps the current volume level on refresh.
    /// </summary>
    ForceMaintainLevel = 0x02
  }
}
