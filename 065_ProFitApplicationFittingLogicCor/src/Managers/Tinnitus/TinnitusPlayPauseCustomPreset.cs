using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Interfaces;
using System;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus;

/// <summary>
/// Extends TinnitusPlayPausePreset, adding consideration for tinnitus env. and custom presets.
/// </summary>
public class TinnitusPlayPauseCustomPreset : TinnitusPlayPausePreset
{
    private readonly ICloudPresetsManager _cloudPresetManager;
    private bool _customPresetLoaded;

    /// <summary>
    /// No environment preset is passed to the base, so this type never tracks the tinnitus
    /// environment.
    /// </summary>
    public TinnitusPlayPauseCustomPreset(ITinnitusFeaturePreset tinnitusFeaturePreset, ExecuteTinnitusPlayPauseDelegate tinnitusPlayPauseDelegate, Side side, IUndoManager undoManager, ICloudPresetsManager cloudPresetManager)
        : base(tinnitusFeaturePreset, tinnitusPlayPauseDelegate, side, undoManager, null)
    {
        _cloudPresetManager = cloudPresetManager;
        _cloudPresetManager.LoadedCustomPresetChanging += CloudPresetsManager_LoadedCustomPresetChanging;
        _cloudPresetManager.CustomPresetLoadedIntoCurrentInstrument += CloudPresetsManager_CustomPresetLoadedIntoCurrentInstrument;
        _cloudPresetManager.CustomPresetUnloadedFromCurrentInstrument += CloudPresetManager_CustomPresetUnloadedFromCurrentInstrument;

        // Play stays blocked and mode changes are ignored until a non-empty custom preset is
        // loaded.
        _customPresetLoaded = false;
        IsPlayingIntent = false;
    }

    /// <summary>
    /// Restricts play/pause button access until manual tinnitus adjustments can be loaded from a custom preset. 
    /// Also restricts access when HIC+ and Tinnitus Type is set to Off.
    /// </summary>
    public override bool IsTinnitusPlayPauseAllowed => _customPresetLoaded
                                                       && TinnitusStimulusModeAdjustment.Enabled
                                                       && TinnitusStimulusModeAdjustment.Position != TinnitusStimulusMode.Off;

    /// <summary>
    /// Ignores changes until tinnitus adjustments can be loaded from a custom preset.
    /// </summary>
    protected override void TinnitusStimulusMode_PositionChanged(object? sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
    {
        if (!_customPresetLoaded)
        {
            return;
        }

        base.TinnitusStimulusMode_PositionChanged(sender, e);
    }

    /// <summary>
    /// Updates allowance for play/pause access when a custom preset with manual tinnitus adjustments has been loaded.
    /// </summary>
    private async void CloudPresetsManager_CustomPresetLoadedIntoCurrentInstrument(object? sender, CustomPresetLoadedIntoCurrentInstrumentEventArgs e)
    {
        // Loading the empty preset identifier leaves play blocked, as if no custom preset were
        // loaded.
        if (e.NewCustomPresetIdentifier != "EmptyCustomPreset")
        {
            _customPresetLoaded = true;

            // Playback starts right away if the loaded preset has a mode other than Off.
            await SetPlayingAsync(IsTinnitusPlayPauseAllowed).ConfigureAwait(false);

            // When a custom preset with manual tinnitus adjustment is loaded, nullify the undo stack so that when the play/pause button is allowed the first time (user has a choice), the
            // Playing Intent doesn't undo back to False.
            ResetStack();
        }
    }

    /// <summary>
    /// Updates allowance for play/pause access while transitioning between custom presets.
    /// </summary>
    private void CloudPresetsManager_LoadedCustomPresetChanging(object? sender, EventArgs e)
    {
        // Blocks play and ignores mode changes while one preset replaces another, until the load
        // event arrives.
        _customPresetLoaded = false;
    }

    /// <summary>
    /// Resets tinnitus playback when the custom preset has been unloaded, and also updates allowance for play/pause access.
    /// </summary>
    private async void CloudPresetManager_CustomPresetUnloadedFromCurrentInstrument(object? sender, EventArgs e)
    {
        _customPresetLoaded = false;

        // Pausing is always allowed, so this stops playback even though play is now blocked.
        await SetPlayingAsync(false).ConfigureAwait(false);
    }

    protected override void Dispose(bool disposing)
    {
        // The base unsubscribes from the adjustments first, and the cloud preset events are
        // removed after.
        base.Dispose(disposing);

        _cloudPresetManager.LoadedCustomPresetChanging -= CloudPresetsManager_LoadedCustomPresetChanging;
        _cloudPresetManager.CustomPresetLoadedIntoCurrentInstrument -= CloudPresetsManager_CustomPresetLoadedIntoCurrentInstrument;
        _cloudPresetManager.CustomPresetUnloadedFromCurrentInstrument -= CloudPresetManager_CustomPresetUnloadedFromCurrentInstrument;
    }
}
