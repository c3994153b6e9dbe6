/*
 * Holds the last known aid command state: active preset, mute, tinnitus mute and nullable default
 * levels. Only tinnitus mute is settable here.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.Interfaces;

public partial interface ILastKnownProtocolCommandStateProvider
{
    int ActivePresetIndex { get; }

    bool IsMuteEnabled { get; }

    bool IsTinnitusStimulusMuted { get; }

    Task SetTinnitusStimulusMutedAsync(bool isMuted);

    event EventHandler<bool> IsTinnitusStimulusMutedChanged;

    int? DefaultVolumeLevel { get; }

    int? DefaultTinnitusLevel { get; }
}
