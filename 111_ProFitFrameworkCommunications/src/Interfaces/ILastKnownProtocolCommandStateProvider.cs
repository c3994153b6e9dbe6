using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Provides the current known protocol state for command functionality.
/// </summary>
public partial interface ILastKnownProtocolCommandStateProvider
{
    /// <summary>
    /// Checks if the specified feature id is supported.
    /// </summary>
    /// <param name="featureId">The feature id.</param>
    /// <returns>True if the feature id is supported, false otherwise.</returns>
    /// <exception cref="InvalidOperationException">If connection is not in the fitting environment.</exception>
    /// <remarks>Answers from the cached feature list.</remarks>
    bool IsFeatureIdSupported(FeatureIds featureId);

    /// <summary>
    /// Sets the state to active and then configures the active preset.
    /// </summary>
    /// <param name="presetIndex">Which backup memory will be active for the active preset.</param>
    /// <remarks>Sets the preset and updates the cached index.</remarks>
    Task SetActivePresetAsync(int presetIndex);

    /// <summary>
    /// Sets the stimulus mute state.
    /// </summary>
    /// <param name="isMuted">Whether or not stimulus mute should be set.</param>
    /// <param name="forceMute">Whether or not to force the task to send regardless of current state.</param>
    /// <returns>True if it mutes/unmutes, false otherwise.</returns>
    /// <remarks>
    /// Please use <see cref="ProProtocolExtensions.SendUiAudioMuteMessageAsync"/> from in the core layer to set mute state; it correctly handles all mute related capabilities/support.
    /// </remarks>
    Task<bool> SetMuteStateAsync(bool isMuted, bool forceMute = false);
}
