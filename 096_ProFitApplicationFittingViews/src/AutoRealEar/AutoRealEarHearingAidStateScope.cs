/*
 * Puts the left and right virtual hearing aids into a fixed state for an AutoREM session and puts
 * that state back on Dispose. The constructor first switches automatic gain acclimation off. It
 * then builds a series of disposable contexts. Each context records current values when it is
 * built, applies its override (tinnitus paused, star normal preset selected, listed adjustments
 * forced off or to zero, instruments muted), and restores the recorded values when disposed. The
 * contexts are kept on a stack, so Dispose undoes them in the reverse order of creation. The gain
 * acclimation switch is applied directly and has no matching step in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    /// <summary>
    /// Callers get an instance only through Create, and every change is applied as soon as it is
    /// constructed.
    /// </summary>
    public class AutoRealEarHearingAidStateScope : IDisposable
    {
        /// <summary>
        /// LIFO order matters: the experience-level context, pushed last, is restored first, and
        /// the tinnitus context, pushed first, is restored last.
        /// </summary>
        private readonly Stack<IDisposable> _hearingAidFeatureAndSettingsDisposableContexts = new Stack<IDisposable>();
        private readonly FittingModel _model;
        /// <summary>
        /// Set only after the stack is fully drained, so a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;

        private AutoRealEarHearingAidStateScope(FittingModel model)
        {
            _model = model.ThrowIfNull("model");

            // One entry per side. The lambda below and every getter check for a null hearing aid,
            // so a side without an instrument is skipped.
            IReadOnlyPair<IVirtualHearingAid> vhas = _model.SupportedFittingInstruments.Convert(x => x.VirtualHearingAid);

            // Ensure that gain acclimation is set to manual gain experience mode.
            vhas.ForEach(vha =>
            {
                IGainAcclimationFeature gainAcclimation = vha?.GetComponent<IGainAcclimationFeature>();
                if (gainAcclimation != null)
                {
                    // The comparison with true treats a missing feature, adjustment or position as
                    // false, so the change happens only when automatic acclimation exists and is
                    // on.
                    if (gainAcclimation.AutomaticGainAcclimation?.IsEnabled?.Position == true)
                    {
                        gainAcclimation.AutomaticGainAcclimation.IsEnabled.Position = false;
                        // The manual experience level is reset to the user-preference default at
                        // the moment automatic acclimation is turned off.
                        gainAcclimation.ManualGainAcclimation.ExperienceLevel.Position = new TargetAccessUserPreferencesFacade()
                            .DefaultExperienceManagerLevel;
                    }
                }
            });

            // Tinnitus is paused before any setting changes and is resumed only after every other
            // context has been restored.
            _hearingAidFeatureAndSettingsDisposableContexts.Push(new PersistTinnitusStateContext(_model.SupportedFittingInstruments.Convert(x => x.TinnitusManager?.TinnitusPlayPauseManager)));
            // The preset moves to the star normal index before the overrides below. The feature
            // getters read FeaturePresets at that same index, so the forced values land on the
            // preset that is now current.
            _hearingAidFeatureAndSettingsDisposableContexts.Push(new PersistPresetAndOverrideToStarPersonalContext(_model));

            // These adjustments must be overridden while using the wizard control.
            // None of these features may be adjusted during an AutoREM session, so they are forced off.
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetImuMotionAdaptationEnabled, false);
            // Each call pushes a context only when at least one side exposes the adjustment.
            // Integer levels are forced to 0, flags to false and directionality to Omni.
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetIsBinauralSpeechInNoiseGainReductionEnabled, false);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetSpeechInNoiseGainReductionLevel, 0);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetTransientNoiseReductionLevel, 0);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetWindGainReductionLevel, 0);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetMachineGainReductionLevel, 0);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetIsAdvancedEnvironmentClassificationEarToEarEnabled, false);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetDirectionalityMode, DirectionalityMode.Omni);
            CreatePersistAdjustmentPositionContextWithOverride(vhas, GetIsFrequencyTranslationEnabled, false);

            // Muting comes after the overrides, so on Dispose the mute state is restored before
            // the overridden adjustments are.
            _hearingAidFeatureAndSettingsDisposableContexts.Push(new PersistMuteStateContext(_model.SupportedFittingInstruments.Convert(x => x.MuteSideManager)));

            // These adjustments must take state back to their original settings.
            CreatePersistAdjustmentPositionContext(vhas, GetExperienceLevel);
        }

        /// <summary>
        /// Returned as IDisposable so it can be used in a using block around the session.
        /// </summary>
        public static IDisposable Create(FittingModel model)
        {
            return new AutoRealEarHearingAidStateScope(model);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // If a context's Dispose throws, the exception leaves the rest of the stack and
                // _disposed unchanged, so a later Dispose call continues with the remaining
                // contexts.
                while (_hearingAidFeatureAndSettingsDisposableContexts.Count > 0)
                {
                    _hearingAidFeatureAndSettingsDisposableContexts.Pop()
                        .Dispose();
                }

                _disposed = true;
            }
        }

        #region Helpers

        /// <summary>
        /// The override is applied inside the context constructor, after the original positions
        /// have been captured.
        /// </summary>
        private void CreatePersistAdjustmentPositionContextWithOverride<T>(IReadOnlyPair<IVirtualHearingAid> vhas, Func<IVirtualHearingAid, IAdjustment<T>> getAdjustment, T overridePosition)
        {
            IReadOnlyPair<IAdjustment<T>> adjustments = GetAdjustments(vhas, getAdjustment);
            if (adjustments != null)
            {
                _hearingAidFeatureAndSettingsDisposableContexts.Push(new PersistAdjustmentPositionContext<T>(adjustments, overridePosition));
            }
        }

        /// <summary>
        /// Records positions without changing them, so only the restore on Dispose takes effect.
        /// The experience level is recorded after the constructor's acclimation step, so that
        /// step's value is what gets restored.
        /// </summary>
        private void CreatePersistAdjustmentPositionContext<T>(IReadOnlyPair<IVirtualHearingAid> vhas, Func<IVirtualHearingAid, IAdjustment<T>> getAdjustment)
        {
            IReadOnlyPair<IAdjustment<T>> adjustments = GetAdjustments(vhas, getAdjustment);
            if (adjustments != null)
            {
                _hearingAidFeatureAndSettingsDisposableContexts.Push(new PersistAdjustmentPositionContext<T>(adjustments));
            }
        }

        /// <summary>
        /// Returns null only when both sides lack the adjustment. When only one side lacks it, a
        /// pair with one null side is returned.
        /// </summary>
        private IReadOnlyPair<IAdjustment<T>> GetAdjustments<T>(IReadOnlyPair<IVirtualHearingAid> vhas, Func<IVirtualHearingAid, IAdjustment<T>> getAdjustment)
        {
            IAdjustment<T> adjustmentLeft = getAdjustment(vhas.Left);
            IAdjustment<T> adjustmentRight = getAdjustment(vhas.Right);
            if (adjustmentLeft == null && adjustmentRight == null)
            {
                return null;
            }

            return new Pair<IAdjustment<T>>(adjustmentLeft, adjustmentRight);
        }

        /// <summary>
        /// Reads the flag from the feature itself, not from a preset. It returns null when the
        /// hearing aid or the feature is missing.
        /// </summary>
        private IAdjustment<bool> GetImuMotionAdaptationEnabled(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.ImuMotionAdaptationEnabled;
        }

        private IAdjustment<bool> GetIsBinauralSpeechInNoiseGainReductionEnabled(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Reads from the feature preset at the star normal index, the preset this scope makes
            // current.
            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.IsBinauralSpeechInNoiseGainReductionEnabled;
        }

        private IAdjustment<int> GetSpeechInNoiseGainReductionLevel(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Same lookup as above; the level is forced to 0 during the session.
            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.SpeechInNoiseGainReductionLevel;
        }

        private IAdjustment<int> GetTransientNoiseReductionLevel(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Preset-level value at the star normal index; forced to 0.
            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.TransientNoiseReductionLevel;
        }

        private IAdjustment<int> GetWindGainReductionLevel(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Preset-level value at the star normal index; forced to 0.
            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.WindGainReductionLevel;
        }

        private IAdjustment<int> GetMachineGainReductionLevel(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Preset-level value at the star normal index; forced to 0.
            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.MachineGainReductionLevel;
        }

        private IAdjustment<bool> GetIsAdvancedEnvironmentClassificationEarToEarEnabled(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Feature-level flag, not read from a preset; forced to false.
            return vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()
                ?.IsAdvancedEnvironmentClassificationEarToEarEnabled;
        }

        private IAdjustment<DirectionalityMode> GetDirectionalityMode(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Uses the directionality feature's preset at the star normal index; forced to Omni.
            return vha.GetComponent<IDirectionalityFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.DirectionalityMode;
        }

        private IAdjustment<bool> GetIsFrequencyTranslationEnabled(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Uses the frequency translation feature's preset at the star normal index; forced to
            // false.
            return vha.GetComponent<IFrequencyTranslationFeature>()
                ?.FeaturePresets[PresetUtils.GetStarNormalPresetIndex(vha)]
                ?.IsFrequencyTranslationEnabled;
        }

        private IAdjustment<GainExperience> GetExperienceLevel(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            // Only the feature is null-checked. ManualGainAcclimation is dereferenced directly
            // once the feature is present.
            return vha.GetComponent<IGainAcclimationFeature>()
                ?.ManualGainAcclimation.ExperienceLevel;
        }

        #endregion Helpers

        /// <summary>
        /// Starts a global tinnitus pause on construction and ends it on Dispose, for whichever
        /// sides the pair contains.
        /// </summary>
        private class PersistTinnitusStateContext : IDisposable
        {
            private readonly IReadOnlyPair<ITinnitusPlayPauseSideManager> _tinnitusPlayPauseManagers;

            public PersistTinnitusStateContext(IReadOnlyPair<ITinnitusPlayPauseSideManager> tinnitusPlayPauseManagers)
            {
                _tinnitusPlayPauseManagers = tinnitusPlayPauseManagers;

                // An empty pair skips both the pause and the later resume.
                if (_tinnitusPlayPauseManagers.Any())
                {
                    IPair<Task> pauseTinnitusTasks =
                        _tinnitusPlayPauseManagers.Convert(x => x.StartGlobalTinnitusPauseAsync(false));

                    // Both sides' pause tasks are started first and then awaited together, so the
                    // constructor returns only after both have completed.
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() => Task.WhenAll(pauseTinnitusTasks));
                }
            }

            public void Dispose()
            {
                if (_tinnitusPlayPauseManagers.Any())
                {
                    IPair<Task> resumeTinnitusTasks = _tinnitusPlayPauseManagers.Convert(x => x.EndGlobalTinnitusPauseAsync());
                    // Ends the global pause on every side in the pair and waits for all of them to
                    // finish before returning.
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() => Task.WhenAll(resumeTinnitusTasks));
                }
            }
        }

        /// <summary>
        /// Mutes every supported side on construction and restores each side's own earlier mute
        /// state on Dispose.
        /// </summary>
        private class PersistMuteStateContext : IDisposable
        {
            private readonly IReadOnlyPair<MuteSideManager> _muteManagers;
            /// <summary>
            /// Sides that are not iterated keep false here.
            /// </summary>
            private readonly Pair<bool> _initialMuteState = new Pair<bool>(false, false);

            public PersistMuteStateContext(IReadOnlyPair<MuteSideManager> muteManagers)
            {
                // Throws when the pair is null or empty, so this context never runs without a mute
                // manager.
                muteManagers.ThrowIfNullOrEmpty("muteManagers");
                _muteManagers = muteManagers;

                foreach (Side side in _muteManagers.SupportedSide.GetSingleDormerex2SideIterator())
                {
                    // The current state must be read before the next line mutes the side,
                    // otherwise the restore would always re-apply true.
                    _initialMuteState[side] = _muteManagers[side].InstrumentMuted;
                    _muteManagers[side].SetMuteState(true, false);
                }
            }

            public void Dispose()
            {
                // Re-apply the initial mute state
                foreach (Side side in _muteManagers.SupportedSide.GetSingleDormerex2SideIterator())
                {
                    // Each side returns to its own recorded state. For example, a left side that
                    // was muted before the session stays muted after it.
                    _muteManagers[side].SetMuteState(_initialMuteState[side], false);
                }
            }
        }

        /// <summary>
        /// Switches the current preset to the star normal index and switches back to the recorded
        /// index on Dispose.
        /// </summary>
        private class PersistPresetAndOverrideToStarPersonalContext : IDisposable
        {
            private readonly FittingModel _model;
            /// <summary>
            /// Both sides start at 0 and are overwritten only for contexts that are valid at
            /// construction.
            /// </summary>
            private readonly Pair<int> _initialPresetIndex = new Pair<int>();

            public PersistPresetAndOverrideToStarPersonalContext(FittingModel model)
            {
                _model = model.ThrowIfNull("model");

                // In the binaural case both sides are switched without per-side preset events, and
                // then one binaural event is fired. The return skips the per-side branches.
                if (_model.BinauralContext.IsValidContext)
                {
                    _initialPresetIndex.Right = _model.RightContext.CurrentPresetIndex;
                    _initialPresetIndex.Left = _model.LeftContext.CurrentPresetIndex;

                    int newRightMemoryIndex = PresetUtils.GetStarNormalPresetIndex(_model.RightContext.VirtualHearingAid);
                    int newLeftMemoryIndex = PresetUtils.GetStarNormalPresetIndex(_model.LeftContext.VirtualHearingAid);

                    AsyncHelper.RunSyncWithoutBlockingDispatcher(
                        () => _model.RightContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(
                            newRightMemoryIndex));
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(
                        () => _model.LeftContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(
                            newLeftMemoryIndex));

                    // The single binaural event carries the right side's new index.
                    _model.FirePresetChanged(newRightMemoryIndex, FittingSide.Binaural);
                    return;
                }

                // Without a binaural context, each valid side is switched on its own through
                // SetCurrentPresetIndexAsync, with no separate FirePresetChanged call.
                if (_model.RightContext.IsValidContext)
                {
                    _initialPresetIndex.Right = _model.RightContext.CurrentPresetIndex;
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() =>
                        _model.RightContext.SetCurrentPresetIndexAsync(
                            PresetUtils.GetStarNormalPresetIndex(_model.RightContext.VirtualHearingAid)));
                }

                if (_model.LeftContext.IsValidContext)
                {
                    _initialPresetIndex.Left = _model.LeftContext.CurrentPresetIndex;
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() =>
                        _model.LeftContext.SetCurrentPresetIndexAsync(
                            PresetUtils.GetStarNormalPresetIndex(_model.LeftContext.VirtualHearingAid)));
                }
            }

            public void Dispose()
            {
                // The branch is chosen from the contexts' validity at the time of disposal, using
                // the same binaural-then-per-side logic as the constructor.
                if (_model.BinauralContext.IsValidContext)
                {
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(
                        () => _model.RightContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(
                            _initialPresetIndex.Right));
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(
                        () => _model.LeftContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(
                            _initialPresetIndex.Left));

                    // As in the constructor, one binaural event reports the right side's restored
                    // index.
                    _model.FirePresetChanged(_initialPresetIndex.Right, FittingSide.Binaural);
                    return;
                }

                if (_model.RightContext.IsValidContext)
                {
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() =>
                    {
                        return _model.RightContext.SetCurrentPresetIndexAsync(
                            _initialPresetIndex.Right);
                    });
                }

                if (_model.LeftContext.IsValidContext)
                {
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() =>
                        _model.LeftContext.SetCurrentPresetIndexAsync(
                            _initialPresetIndex.Left));
                }
            }
        }

        /// <summary>
        /// Records both sides' positions when built, and on Dispose writes them back even if an
        /// adjustment is disabled.
        /// </summary>
        private class PersistAdjustmentPositionContext<T> : IDisposable
        {
            private readonly IReadOnlyPair<IAdjustment<T>> _adjustments;
            /// <summary>
            /// Captured before any override, so Dispose returns to the pre-session values.
            /// </summary>
            private readonly IReadOnlyPair<T> _initialPositions;

            public PersistAdjustmentPositionContext(IReadOnlyPair<IAdjustment<T>> adjustments)
            {
                _adjustments = adjustments.ThrowIfNull("adjustments");
                _initialPositions = adjustments.Convert(x => x.Position);
            }

            public PersistAdjustmentPositionContext(IReadOnlyPair<IAdjustment<T>> adjustments, T overridePosition)
            {
                _adjustments = adjustments.ThrowIfNull("adjustments");
                _initialPositions = adjustments.Convert(x => x.Position);

                // Writing with SetPositionEvenIfDisabled means the override is applied even to
                // adjustments that are currently disabled.
                foreach (IAdjustment<T> adjustment in _adjustments)
                {
                    adjustment.SetPositionEvenIfDisabled(overridePosition);
                }
            }

            public void Dispose()
            {
                // Each side is restored from its own recorded position, for example left to 2 and
                // right to 3 if those were the values when the context was built.
                _adjustments.ForEachSide((adjustment, side) => adjustment.SetPositionEvenIfDisabled(_initialPositions[side]));
            }
        }
    }
}
