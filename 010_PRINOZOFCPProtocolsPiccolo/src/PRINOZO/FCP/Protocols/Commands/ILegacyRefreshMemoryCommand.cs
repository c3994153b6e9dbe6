using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// This interface is an unfortunately shared command intended to control
  /// the preset switch behavior of the firmware.  This should only really
  /// be used with firmware which is still in parameter memory-driven systems.
  /// </summary>
  public interface ILegacyRefreshMemoryCommand : IPresetChangedNotifier
  {
    /// <summary>
    /// The index selects which memory to refresh; PresetChanged comes from IPresetChangedNotifier.
    /// </summary>
    Task RefreshMemoryAsync(int index);
    /// <summary>
    /// Refreshes the currently selected memory.
    /// </summary>
    Task RefreshCurrentMemoryAsync();
  }
}
