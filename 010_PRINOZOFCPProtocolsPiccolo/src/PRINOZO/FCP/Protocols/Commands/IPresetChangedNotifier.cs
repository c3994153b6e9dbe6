using System;

namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// This interface is an unfortunately shared command intended to control
  /// the preset switch behavior of the firmware.  This should only really
  /// be used with firmware which is still in parameter memory-driven systems.
  /// </summary>
  public interface IPresetChangedNotifier
  {
    /// <summary>
    /// Raised when the preset changes. Subscribers receive EventArgs only, with no preset data.
    /// </summary>
    event EventHandler PresetChanged;
  }
}
