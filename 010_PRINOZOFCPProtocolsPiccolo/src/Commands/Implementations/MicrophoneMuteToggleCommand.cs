using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("This command uses obsolete Piccolo commands and should not be used.")]
  public class MicrophoneMuteToggleCommand : IMicrophoneMuteToggle, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private IUserInterfaceExecuteFeatureCommandV2 _userInterfaceExecuteFeatureCommandV2;
    [NeedsDependency] private IUserInterfaceReadControlStateCommand _getUserInterfaceControlStateCommand;
    /// <summary>
    /// Holds the level seen just before the last fallback mute by this instance, so a restore
    /// depends on the same instance having done the mute.
    /// </summary>
    private int? _previousVolumeLevel;

    public byte CommandCode => _userInterfaceExecuteFeatureCommandV2.CommandCode;
    public int CapabilityBitIndex => _userInterfaceExecuteFeatureCommandV2.CapabilityBitIndex;

    private readonly bool _supportsSetMicMuteFeatureId;
    public MicrophoneMuteToggleCommand(Version protocolVersion)
    {
      var minimumAidVersionForSettingMicMute = new Version(0, 4, 1, 0);
      _supportsSetMicMuteFeatureId = (protocolVersion >= minimumAidVersionForSettingMicMute);
    }

    public async Task SetMicrophoneMuteAsync(bool isMuting)
    {
      if (_supportsSetMicMuteFeatureId)
      {
        await _userInterfaceExecuteFeatureCommandV2.ExecuteUserInterfaceFeatureAsync(UserInterfaceFeatureId.SetMicMute, isMuting ? 1 : 0, UserInterfaceExecuteFeatureControlFlags.InhibitIndicator | UserInterfaceExecuteFeatureControlFlags.InhibitEarToEar).ConfigureAwait(false);
      }
      else
      {
        var currentMicrophoneControlState = await _getUserInterfaceControlStateCommand.ReadVolumeControlStateAsync(UserInterfaceControl.MicrophoneVolume).ConfigureAwait(false);
        var alreadyMuted = currentMicrophoneControlState.IsMuted;
        // Returning early also stops a repeated mute from overwriting the stored level with the
        // already muted level.
        if (alreadyMuted == isMuting)
          return;

        int targetVolume;
        if (isMuting)
        {
          _previousVolumeLevel = currentMicrophoneControlState.Level;
          targetVolume = 0;
        }
        else
        {
          // If this instance never stored a level, for example because the device was muted by
          // other means, the device's default level is restored.
          targetVolume = _previousVolumeLevel ?? currentMicrophoneControlState.DefaultLevel;
        }

        await _userInterfaceExecuteFeatureCommandV2.ExecuteUserInterfaceFeatureAsync(UserInterfaceFeatureId.SetVolumeNoIndicator, targetVolume, UserInterfaceExecuteFeatureControlFlags.InhibitIndicator | UserInterfaceExecuteFeatureControlFlags.InhibitEarToEar).ConfigureAwait(false);
      }
    }
  }
}
