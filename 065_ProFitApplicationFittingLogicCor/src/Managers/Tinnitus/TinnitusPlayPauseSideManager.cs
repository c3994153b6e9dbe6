using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using Nito.AsyncEx;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.RemoteProgramming.Interfaces;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus
{
  /// <summary>
  /// <see cref="ITinnitusPlayPauseSideManager"/> implementation.
  /// </summary>
  /// <seealso cref="ITinnitusPlayPauseSideManager"/>
  public class TinnitusPlayPauseSideManager : ITinnitusPlayPauseSideManager, IDisposable
  {
    #region private fields

    private readonly IFittingInstrument _fittingInstrument;
    private readonly ILastKnownProtocolCommandStateProvider _lastKnownProtocolCommandStateProvider;

    private IDictionary<int, ITinnitusPlayPausePreset> _tinnitusPlayPausePresets;

    private bool _globalTinnitusPauseActive;
    private bool _pauseTransactionActive;
    private bool _globalPauseIsPreservingIntent;

    private readonly IUndoManager _undoManager;

    private bool _disposed;
    
    // synchronization helper. allows only 1 mute state change at a time.
    private readonly AsyncLock _muteCommandLock = new AsyncLock();  
    private AsyncAutoResetEvent _resetEvent = new AsyncAutoResetEvent(false);
    private bool _processingTinnitusPlayPauseCommand;
    #endregion

    #region public constructor/methods

    /// <summary>
    /// Initializes a new instance of the <see cref="TinnitusPlayPauseSideManager"/> class.
    /// </summary>
    /// <param name="fittingInstrument">Fitting instrument instance.</param>
    /// <param name="undoManager">Undo manager instance.</param>
    public TinnitusPlayPauseSideManager(IFittingInstrument fittingInstrument, IUndoManager undoManager)
    {
      _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
      _undoManager = undoManager.ThrowIfNull(nameof(undoManager));
      _tinnitusPlayPausePresets = new Dictionary<int, ITinnitusPlayPausePreset>();
      _lastKnownProtocolCommandStateProvider = fittingInstrument.CommServices.
        CommunicationsManager.GetDeviceModel(_fittingInstrument.Side).LastKnownProtocolCommandStateProvider;

      _fittingInstrument.CurrentPresetChanged += FittingInstrument_CurrentPresetChanged;
      // Fixed for the lifetime of this instance; when simulated, IsPlaying follows the current
      // preset's intent instead of the aid.
      IsPlayPauseSimulated = !_fittingInstrument.Source.IsLiveOrCloud();
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public void Initialize(IEnumerable<ITinnitusPlayPausePreset> testPresets = null)
    {
      // If we're testing, use the test presets. Otherwise, create the presets for the product.
      if (testPresets != null)
      {
        // Throws on duplicate Index values.
        _tinnitusPlayPausePresets = testPresets.ToDictionary(p => p.Index);
      }
      else
      {
        var tinnitusFeature = _fittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
        if (tinnitusFeature != null)
        {
          var environmentFeature = _fittingInstrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
          if (environmentFeature != null)
          {
            var presetConfig = _fittingInstrument.VirtualHearingAid.PresetConfiguration;
            var cloudPresetManager = _fittingInstrument.CommServices.GetInterface<IFittingServices>().CloudPresetsManager;
            foreach (var tinnitusPreset in tinnitusFeature.FeaturePresets)
            {
              // Expects every tinnitus preset index to also exist among the environment presets;
              // otherwise this lookup fails.
              var envPreset = environmentFeature.FeaturePresets[tinnitusPreset.PresetIndex];
              // Only create the Tinnitus Customized preset for assistive products with 2pMic (excludes 03). Assumes Environments Customized functionality has to be 2pMic based.
              _tinnitusPlayPausePresets[tinnitusPreset.PresetIndex] = presetConfig.MobilePresets.Contains(tinnitusPreset.PresetIndex)
                ? new TinnitusPlayPauseCustomPreset(tinnitusPreset, ExecuteTinnitusPresetMuteCommandAsync, _fittingInstrument.Side, _undoManager, cloudPresetManager)
                : new TinnitusPlayPausePreset(tinnitusPreset, ExecuteTinnitusPresetMuteCommandAsync, _fittingInstrument.Side, _undoManager, envPreset);
            }
          }
        }
      }

      // The aid's mute updates are only watched when live or cloud, matching the subscription
      // removed in Dispose.
      if (!IsPlayPauseSimulated)
      {
        _lastKnownProtocolCommandStateProvider.IsTinnitusStimulusMutedChanged += LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged;
      }
    }

    #endregion

    #region public properties

    /// <inheritdoc />
    public bool IsPlayPauseAllowed => _tinnitusPlayPausePresets[_fittingInstrument.CurrentPresetIndex].IsTinnitusPlayPauseAllowed;

    /// <inheritdoc/>
    public bool IsPlayPauseSimulated { get; }

    /// <inheritdoc />
    public bool IsPlayingIntent => _tinnitusPlayPausePresets[_fittingInstrument.CurrentPresetIndex].IsPlayingIntent;

    /// <inheritdoc/>
    public IEnumerable<int> PresetsWithPausedStimulusIntent =>
      from p in _tinnitusPlayPausePresets
      where p.Value.IsTinnitusPlayPauseAllowed && !p.Value.IsPlayingIntent
      select p.Key;

    /// <inheritdoc />
    public IEnumerable<int> PresetsWithTinnitusEnvironmentNotYetPlayed =>
      from p in _tinnitusPlayPausePresets
      where p.Value.IsTinnitusPlayPauseAllowed && p.Value.IsTinnitusEnvironmentAndTinnitusNotYetPlayed
      select p.Key;

    /// <inheritdoc />
    public event EventHandler<SingleSideValueChangedEventArgs<bool>> TinnitusPlayingIntentChanged;

    #endregion

    #region ITinnitusPlayPausePreset

    /// <inheritdoc />
    public bool IsPlaying
    {
      get
      {
        // If the fitting instrument is live or cloud, retrieve the playing state from the aid.
        if (!IsPlayPauseSimulated)
        {
          return !_lastKnownProtocolCommandStateProvider.IsTinnitusStimulusMuted;
        }
        // Otherwise, return the current preset's playing state.
        return IsPlayingIntent;
      }
    }

    /// <inheritdoc />
    public event EventHandler<SingleSideValueChangedEventArgs<bool>> TinnitusPlayingChanged;

    /// <inheritdoc />
    public bool IsTinnitusViewActive
    {
      set
      {
        foreach (var presetHandler in _tinnitusPlayPausePresets.Values)
        {
          presetHandler.IsTinnitusViewActive = value;
        }
      }
    }

    /// <inheritdoc />
    public event EventHandler ProcessingTinnitusPlayPauseChangeComplete;

    /// <inheritdoc />
    public bool IsProcessingTinnitusPlayPauseChange => _processingTinnitusPlayPauseCommand;

    /// <inheritdoc />
    /// <remarks>Since this operation is affecting the mute command indicated by <see cref="ProcessingTinnitusPlayPauseChangeComplete"/> synchronization must be enabled.</remarks>
    public async Task SetPlayingAsync(bool playing)
    {
      if (!IsPlayPauseAllowed)
      {
        return;
      }
      // Goes through the preset, which calls back into ExecuteTinnitusPresetMuteCommandAsync.
      await _tinnitusPlayPausePresets[_fittingInstrument.CurrentPresetIndex].SetPlayingAsync(playing);
    }

    /// <inheritdoc/>
    public async Task StartGlobalTinnitusPauseAsync(bool preserveIntent = false)
    {
      if (_globalTinnitusPauseActive)
      {
        return;
      }
      // Set before any await so that a second call made during the command returns early.
      _globalTinnitusPauseActive = true;
      _globalPauseIsPreservingIntent = preserveIntent;
      
      if (preserveIntent)
      {
        foreach (var presetHandler in _tinnitusPlayPausePresets.Values)
        {
          // Presets keep their playing intent frozen while paused, so ending the pause restores
          // what they had before.
          presetHandler.PreservePlayingStateAndIgnoreChanges = true;
        }
      }

      BasicLogManager.GetLogger(GetType()).Debug(
        FormattableString.Invariant($"Pausing tinnitus in all presets for side {_fittingInstrument.Side}."));

      // Only pause when the aid is playing or when there is an intent to play.
      var needsToPauseTinnitus = IsPlaying || IsPlayingIntent;
      if (needsToPauseTinnitus)
      {
        await ExecuteCoreTinnitusMuteCommandAsync(false);
      }

    }

    /// <inheritdoc/>
    public async Task EndGlobalTinnitusPauseAsync()
    {
      // A pause owned by a transaction can only be ended by disposing that transaction.
      if (!_globalTinnitusPauseActive || _pauseTransactionActive)
      {
        return;
      }

      BasicLogManager.GetLogger(GetType()).Debug(
        FormattableString.Invariant($"Restoring the tinnitus stimulus in all presets for side {_fittingInstrument.Side}."));

      if (_globalPauseIsPreservingIntent)
      {
        _globalPauseIsPreservingIntent = false;
        foreach (var presetHandler in _tinnitusPlayPausePresets.Values)
        {
          presetHandler.PreservePlayingStateAndIgnoreChanges = false;
        }
      }

      // Nothing is sent when the current preset intends to pause, because the aid was already
      // muted by the global pause.
      if (IsPlayingIntent)
      {
        await ExecuteCoreTinnitusMuteCommandAsync(_tinnitusPlayPausePresets[_fittingInstrument.CurrentPresetIndex].IsPlayingIntent);
      }

      // Cleared only after the restore command, so a preset change during the await does not send
      // its own mute command.
      _globalTinnitusPauseActive = false;
    }

    /// <inheritdoc />
    public async Task<AsyncDisposableTransaction> GetTinnitusPauseTransactionAsync(bool preserveIntent = false)
    {
      if (_pauseTransactionActive || _globalTinnitusPauseActive)
      {
        // A no-op transaction is handed out when a pause is already active, so disposing it never
        // ends a pause that someone else started.
        return new AsyncDisposableTransaction(() => Task.CompletedTask);
      }

      // Set before starting the pause so that EndGlobalTinnitusPauseAsync ignores outside calls
      // until this transaction is disposed.
      _pauseTransactionActive = true;
      await StartGlobalTinnitusPauseAsync(preserveIntent).ConfigureAwait(false);

      return new AsyncDisposableTransaction(async () =>
      {
        // Cleared first, otherwise EndGlobalTinnitusPauseAsync would return early because a
        // transaction is still active.
        _pauseTransactionActive = false;
        await EndGlobalTinnitusPauseAsync().ConfigureAwait(false);
      });
    }

    #endregion

    #region private methods

    private void LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged(object sender, bool isMuted)
    {
      // Releases the wait in ExecuteCoreTinnitusMuteCommandAsync; this must run before listeners
      // are notified.
      _resetEvent?.Set();
      var newIsPlaying = !isMuted;
      // The event carries only the new muted value, so the old value is taken as its opposite; a
      // repeated update with the same value is still reported as a change.
      var oldIsPlaying = !newIsPlaying;
      TinnitusPlayingChanged?.Invoke(this,
        new SingleSideValueChangedEventArgs<bool>(oldIsPlaying, newIsPlaying, _fittingInstrument.Side));
    }

    /// <summary>
    /// Updates the play pause state of the aid (if applicable) when the new preset should not use the state from the old preset.
    /// </summary>
    private async void FittingInstrument_CurrentPresetChanged(object sender, ValueChangedEventArgs<int> e)
    {
      var currentPreset = _tinnitusPlayPausePresets[_fittingInstrument.CurrentPresetIndex];
      var shouldPlay = currentPreset.IsTinnitusPlayPauseAllowed && currentPreset.IsPlayingIntent;
      // Throws KeyNotFoundException if either the old or the new preset index was never added by
      // Initialize.
      var oldPresetShouldPlay = _tinnitusPlayPausePresets[e.OldValue].IsTinnitusPlayPauseAllowed && _tinnitusPlayPausePresets[e.OldValue].IsPlayingIntent;
      // Raise the playing intent change event when the presets have different playing intents.
      if (shouldPlay != oldPresetShouldPlay)
      {
        TinnitusPlayingIntentChanged?.Invoke(this,
          new SingleSideValueChangedEventArgs<bool>(oldPresetShouldPlay, shouldPlay, _fittingInstrument.Side));
      }
      // Update the play state based solely based on the new preset only if global pause has not been activated.
      if (!_globalTinnitusPauseActive)
      {
        // During a global pause the aid stays muted; the new preset's intent is applied when
        // EndGlobalTinnitusPauseAsync runs.
        await ExecuteCoreTinnitusMuteCommandAsync(shouldPlay).ConfigureAwait(false);
      }
    }
    #endregion

    #region tinnitus people aid mute functionality

    /// <summary>
    /// Callback handed to each preset; presetIndex identifies which preset's intent changed.
    /// </summary>
    private async Task ExecuteTinnitusPresetMuteCommandAsync(bool shouldPlay, int presetIndex)
    {
      // Raise the intent event; update the playing state only if global pause has not been activated and called on the current preset
      TinnitusPlayingIntentChanged?.Invoke(this,
        new SingleSideValueChangedEventArgs<bool>(!shouldPlay, shouldPlay, _fittingInstrument.Side));

      // Changes to a preset that is not current only record the intent; the aid follows the
      // current preset alone.
      if (!_globalTinnitusPauseActive && _fittingInstrument.CurrentPresetIndex == presetIndex)
      {
        await ExecuteCoreTinnitusMuteCommandAsync(shouldPlay).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Executes a mute command against the current preset.
    /// <param name="shouldPlay">When true, Tinnitus people aid mute is disabled.</param>
    /// </summary>
    private async Task<bool> ExecuteCoreTinnitusMuteCommandAsync(bool shouldPlay)
    {
      //Exit if this object has been disposed.
      if (_disposed)
      {
        // Returning false keeps preset callbacks that arrive after Dispose from touching the aid.
        return false;
      }
      
      // When the fitting instrument is disconnected from aids, simulate the play/pause transaction.
      if (IsPlayPauseSimulated)
      {
        // Offline there is no aid response, so the playing change is reported at once and always
        // counts as a success.
        TinnitusPlayingChanged?.Invoke(this,
          new SingleSideValueChangedEventArgs<bool>(!shouldPlay, shouldPlay, _fittingInstrument.Side));
        return true;
      }

      // Exit if the aid state already matches the requested state, and no playPause transaction is being processed.
      if (shouldPlay == IsPlaying && !_processingTinnitusPlayPauseCommand )
      {
        return true;
      }

      using (await _muteCommandLock.LockAsync().ConfigureAwait(false))
      {
        _processingTinnitusPlayPauseCommand = true;
        // A fresh event per command drops any Set left over from an earlier muted-state change, so
        // the wait below only ends on an update that arrives after this command is sent.
        _resetEvent = new AsyncAutoResetEvent(false);

        // The setparam for Tinnitus mute does not generate an exception if the command does not get a response.
        // Failed commands will be covered by the timeout counter.
        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
        {
          try
          {
            // Write some debug information to the log to indicate what is being requested.
            BasicLogManager.GetLogger(GetType()).Debug(
            FormattableString.Invariant($"Updating the live aid tinnitus mute state for side {_fittingInstrument.Side} to {TinnitusPlayPausePreset.GetIntentString(shouldPlay)}"));
            
            // A sent mute command should be followed by a mute status update to fire IsTinnitusStimulusMutedChanged
            var shouldMute = !shouldPlay;
            await _lastKnownProtocolCommandStateProvider.SetTinnitusStimulusMutedAsync(shouldMute).ConfigureAwait(false);

            // Wait for the aid "isMuted" state to eventually change and handle logging the event through LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged.
            await _resetEvent.WaitAsync(cts.Token).ConfigureAwait(false);
            return shouldPlay == IsPlaying;
          }
          catch (OperationCanceledException)
          {
            string infoMessage = FormattableString.Invariant($"A cancellation occurred when changing the tinnitus mute state for side {_fittingInstrument.Side}. Timeout = {cts.IsCancellationRequested}, Aid matches requested state = {shouldPlay == IsPlaying}");
            BasicLogManager.GetLogger(GetType()).Error(infoMessage);
          }
          catch (Exception exception)
          {
            BasicLogManager.GetLogger(GetType()).Error(
            FormattableString.Invariant($"An exception occurred when changing the tinnitus mute state for side {_fittingInstrument.Side}."), exception);
          }
          finally
          {
            // Cleared in finally so a failed or timed-out command never leaves the processing flag
            // set, which would stop the early exit above from ever applying again.
            _processingTinnitusPlayPauseCommand = false;
            ProcessingTinnitusPlayPauseChangeComplete?.Invoke(this, EventArgs.Empty);
          }
        }
      }
      return shouldPlay == IsPlaying;
    }
    #endregion
    #region Dispose Pattern

    /// <inheritdoc />
    public void Dispose()
    {
      if (_disposed)
      {
        return;
      }
      _disposed = true;
      foreach (var disposablePreset in _tinnitusPlayPausePresets.Values.OfType<IDisposable>())
      {
        disposablePreset.Dispose();
      }

      // Removing a handler that was never added, as in simulated mode, has no effect.
      _lastKnownProtocolCommandStateProvider.IsTinnitusStimulusMutedChanged -= LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged;
      _fittingInstrument.CurrentPresetChanged -= FittingInstrument_CurrentPresetChanged;
    }

    #endregion
  }
}
