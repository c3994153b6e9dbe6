using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Last known preset, mute and feature state, held so it can be read without going to the device.
/// </summary>
public interface ILastKnownProtocolCommandStateProvider
{
    /// <summary>
    /// Index of the active preset as last seen.
    /// </summary>
    int ActivePresetIndex { get; }

    bool IsMuteEnabled { get; }

    /// <summary>
    /// Answers from the cached feature list.
    /// </summary>
    bool IsFeatureIdSupported(FeatureIds featureId);

    bool IsTinnitusStimulusMuted { get; }

    Task SetTinnitusStimulusMutedAsync(bool isMuted);

    event EventHandler<bool> IsTinnitusStimulusMutedChanged;

    /// <summary>
    /// Please use <see cref="ProProtocolExtensions.SendUiAudioMuteMessageAsync"/> from in the core layer to set mute state; it correctly handles all mute related capabilities/support.
    /// </summary>
    Task<bool> SetMuteStateAsync(bool isMuted, bool forceMute = false);

    /// <summary>
    /// Sets the preset and updates the cached index.
    /// </summary>
    Task SetActivePresetAsync(int presetIndex);

    /// <summary>
    /// Null until a default volume has been reported.
    /// </summary>
    int? DefaultVolumeLevel { get; }

    /// <summary>
    /// Null until a default tinnitus level has been reported.
    /// </summary>
    int? DefaultTinnitusLevel { get; }
}
