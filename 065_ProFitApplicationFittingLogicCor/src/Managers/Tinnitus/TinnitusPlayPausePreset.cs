using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Framework;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus;

/// <summary>
/// Handles the playing intent for tinnitus records under a specific preset.
/// </summary>
public class TinnitusPlayPausePreset : ITinnitusPlayPausePreset, IDisposable
{
    public delegate Task ExecuteTinnitusPlayPauseDelegate(bool shouldPlay, int presetIndex);

    private readonly ExecuteTinnitusPlayPauseDelegate _tinnitusPlayPauseDelegate;
    private readonly Side _side;
    private readonly IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>? _environmentAdjustment;
    private Stack<(bool, TinnitusStimulusMode)> _undoStack = new();
    private readonly IUndoManager _undoManager;
    private bool _isPlayingIntent;
    private bool _isTinnitusViewActive;
    private bool _isTinnitusEnvironmentAndTinnitusNotYetPlayed;

    private bool _preservePlayingStateAndIgnoreChanges;

    #region ITinnitusPlayPausePreset Members

    /// <summary>
    /// Leaves exactly one entry, the current intent and mode, as the base that undo can return to.
    /// </summary>
    protected void ResetStack()
    {
        _undoStack.Clear();
        _undoStack.Push((IsPlayingIntent, TinnitusStimulusModeAdjustment.Position));
    }

    protected IAdjustment<TinnitusStimulusMode> TinnitusStimulusModeAdjustment { get; }

    /// <summary>
    /// Creates a tinnitus play/pause handler for the specific preset.
    /// </summary>
    public TinnitusPlayPausePreset(ITinnitusFeaturePreset tinnitusFeaturePreset, ExecuteTinnitusPlayPauseDelegate tinnitusPlayPauseDelegate, Side side, IUndoManager undoManager, IEnvironmentsFeaturePreset? environmentsFeaturePreset)
    {
        TinnitusStimulusModeAdjustment = tinnitusFeaturePreset.TinnitusStimulusMode;
        TinnitusStimulusModeAdjustment.PositionChanged += TinnitusStimulusMode_PositionChanged;

        _tinnitusPlayPauseDelegate = tinnitusPlayPauseDelegate;
        _side = side;
        _undoManager = undoManager;

        _environmentAdjustment = environmentsFeaturePreset?.Environment;
        if (_environmentAdjustment != null)
        {
            _environmentAdjustment.PositionChanged += EnvironmentAdjustment_PositionChanged;
        }
        
        Index = tinnitusFeaturePreset.PresetIndex;

        // With the adjustment disabled the stack starts empty and the intent stays false.
        if (TinnitusStimulusModeAdjustment.Enabled)
        {
            IsPlayingIntent = TinnitusStimulusModeAdjustment.Position != TinnitusStimulusMode.Off;
            _undoStack.Push((IsPlayingIntent, TinnitusStimulusModeAdjustment.Position));
        }
    }

    /// <summary>
    /// Preset index of tinnitus feature.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Grabs whether or not the tinnitus stimulus can currently be played, determined by manual tinnitus adjustments .
    /// </summary>
    public virtual bool IsTinnitusPlayPauseAllowed => TinnitusStimulusModeAdjustment.Enabled
                                                      && TinnitusStimulusModeAdjustment.Position != TinnitusStimulusMode.Off;

    /// <summary>
    /// Whether or the not the status of the play intent of the tinnitus stimulus is playing or paused.
    /// </summary>
    public bool IsPlayingIntent
    {
        get => _isPlayingIntent;
        init => _isPlayingIntent = value;
    }

    /// <summary>
    /// Starts or pauses the tinnitus stimulus, synchronized with environment stimulus (via LogicCore).
    /// </summary>
    public async Task SetPlayingAsync(bool shouldPlay)
    {
        // Only an actual change of intent reaches the delegate; repeated calls with the same value
        // do nothing.
        if (_isPlayingIntent != shouldPlay)
        {
            // A request to play is dropped when the mode is Off or disabled, but a request to
            // pause always goes through.
            if (shouldPlay && !IsTinnitusPlayPauseAllowed)
            {
                return;
            }

            _isPlayingIntent = shouldPlay;

            if (shouldPlay)
            {
                // Pressing play clears the flag set when the tinnitus environment was entered
                // without playing.
                _isTinnitusEnvironmentAndTinnitusNotYetPlayed = false;
            }

            BasicLogManager.GetLogger(GetType()).Debug(FormattableString.Invariant($"Setting the tinnitus stimulus for preset {Index} to {GetIntentString(IsPlayingIntent)} for {_side}."));
            await _tinnitusPlayPauseDelegate(shouldPlay, Index).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Checks when the user has opened the tinnitus screen for the first time during the session.
    /// Used to determine the sound to play from the adjustment checks.
    /// </summary>
    public bool IsTinnitusViewActive
    {
        set => _isTinnitusViewActive = value;
    }

    /// <summary>
    /// Checks if the Tinnitus button and not Play button was pressed when switching to tinnitus env.
    /// Used to reset when Tinnitus type goes back to Off when switching to tinnitus env first.
    /// </summary>
    public bool IsTinnitusEnvironmentAndTinnitusNotYetPlayed => _isTinnitusEnvironmentAndTinnitusNotYetPlayed;

    public bool PreservePlayingStateAndIgnoreChanges
    {
        get => _preservePlayingStateAndIgnoreChanges;
        set
        {
            _preservePlayingStateAndIgnoreChanges = value;

            // Turning this on while playing a mode that is no longer allowed saves the current
            // state for undo and forces a pause.
            if (IsPlayingIntent && !IsTinnitusPlayPauseAllowed)
            {
                var undoItem = (_isPlayingIntent, TinnitusStimulusModeAdjustment.Position);
                _undoStack.Push(undoItem);
                // Not awaited; the intent field is set before the delegate is awaited, so the
                // pause takes effect on this call.
                SetPlayingAsync(false); // No need to do await since an obvious side effect is to set the value directly to disable tinnitus

                if (_isTinnitusEnvironmentAndTinnitusNotYetPlayed && TinnitusStimulusModeAdjustment.Position == TinnitusStimulusMode.Off)
                {
                    _isTinnitusEnvironmentAndTinnitusNotYetPlayed = false;
                }
            }
        }
    }
    #endregion ITinnitusPlayPausePreset Members

    /// <summary>
    /// Used to pause/stop the tinnitus stimulus when certain adjustments in the tinnitus feature have change.
    /// </summary>
    protected virtual async void TinnitusStimulusMode_PositionChanged(object? sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
    {
        if (_preservePlayingStateAndIgnoreChanges)
        {
            return;
        }

        // Records the intent and mode as they were before this change, so an undo back to the old
        // mode can restore the old intent.
        var undoItem = (_isPlayingIntent, e.OldPosition);

        // Looking at the top item in the undo stack
        var potentialUndoItem = (false, TinnitusStimulusMode.Off);
        // During undo/redo, a top entry whose mode equals the new position means this change is
        // reversing that entry, so it is popped instead of pushing another.
        if (_undoManager.UndoRedoOperationInProgress && _undoStack.TryPeek(out potentialUndoItem) && potentialUndoItem.Item2 == e.NewPosition)
        {
            // the undo item matches the new undo value, so we should remove it from the stack
            _undoStack.Pop();

            // Don't play the items when in the environment, except when on tinnitus screen.
            if (_isTinnitusViewActive || _environmentAdjustment?.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Tinnitus)
            {
                await SetPlayingAsync(potentialUndoItem.Item1).ConfigureAwait(false);
            }
            else
            {
                // Outside the tinnitus screen and environment an undo never restores the old
                // intent; it plays only if the restored mode allows it.
                await SetPlayingAsync(IsTinnitusPlayPauseAllowed).ConfigureAwait(false);
            }
        }
        else
        {
            // the item doesn't match and the undo stack should be updated
            _undoStack.Push(undoItem);

            // kill the playback for this position
            await SetPlayingAsync(false).ConfigureAwait(false);
        }

        // Once the mode returns to Off, the flag for entering the tinnitus environment before
        // playing is no longer needed.
        if (_isTinnitusEnvironmentAndTinnitusNotYetPlayed && e.NewPosition == TinnitusStimulusMode.Off)
        {
            _isTinnitusEnvironmentAndTinnitusNotYetPlayed = false;
        }
    }

    /// <summary>
    /// Used to monitor when the tinnitus environment is changing over. Important for resetting the bool that checks if the user
    /// has hit play/pause for the tinnitus feature when switching to the tinnitus env for the first time.
    /// </summary>
    private async void EnvironmentAdjustment_PositionChanged(object? sender, PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
    {
        if (_preservePlayingStateAndIgnoreChanges)
        {
            return;
        }

        // Loading a saved session that is already in the tinnitus environment does not count as
        // switching to it, so it neither sets the flag nor pauses.
        if (e.NewPosition == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Tinnitus && !e.IsDeserializing)
        {
            _isTinnitusEnvironmentAndTinnitusNotYetPlayed = true;
            await SetPlayingAsync(false).ConfigureAwait(false);
        }
        else
        {
            _isTinnitusEnvironmentAndTinnitusNotYetPlayed = false;
        }
    }

    public static string GetIntentString(bool isPlaying) => isPlaying ? "playing" : "paused";

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Only unsubscribes; the disposing flag is not checked, so this runs the same on every call.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_environmentAdjustment != null)
        {
            _environmentAdjustment.PositionChanged -= EnvironmentAdjustment_PositionChanged;
        }

        TinnitusStimulusModeAdjustment.PositionChanged -= TinnitusStimulusMode_PositionChanged;
    }
}
