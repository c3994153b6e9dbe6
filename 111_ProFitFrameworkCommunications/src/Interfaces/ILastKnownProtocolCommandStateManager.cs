using System;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Managers the current known protocol state for commands.
/// </summary>
public interface ILastKnownProtocolCommandStateManager : ILastKnownProtocolCommandStateProvider
{
    /// <summary>
    /// Gets the default volume level.
    /// </summary>
    /// <value>
    /// The default volume level.
    /// </value>
    int? DefaultVolumeLevel { get; }

    /// <summary>
    /// Gets the default tinnitus level.
    /// </summary>
    /// <value>
    /// The default tinnitus level.
    /// </value>
    int? DefaultTinnitusLevel { get; }

    /// <summary>
    /// Initializes all the command state.
    /// </summary>
    Task SyncStateForFittingStartAsync();

    /// <summary>
    /// Synchronizes the state for reconnection asynchronous.
    /// </summary>
    Task SyncStateForReconnectionAsync();

    /// <summary>
    /// Clears the state.
    /// </summary>
    void ClearState();

    /// <summary>
    /// Occurs when <see cref="IsTinnitusStimulusMuted"/> changed.
    /// </summary>
    event EventHandler<bool> IsTinnitusStimulusMutedChanged;
}
