using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features;
using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// State for resolving binaural settings conflicts between the left and right devices
    /// </summary>
    public class SettingsConflictResolutionState : StartFittingStateBase
    {
        /// <summary>
        /// Creates a new <see cref="SettingsConflictResolutionState"/>.
        /// </summary>
        public SettingsConflictResolutionState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <inheritdoc/>
        public override Task<StartFittingStateBase> EnterAsync()
        {
            // Only a binaural fitting has two aids to compare; every other side skips straight to
            // the voice indicator update check.
            if (StateMachine.FittingSide == FittingSide.Binaural)
            {
                var leftVha = StateMachine.ActiveDeviceModels.Left.VirtualHearingAid;
                var rightVha = StateMachine.ActiveDeviceModels.Right.VirtualHearingAid;

                var binauralConflictManager = new BinauralConflictManager(leftVha, rightVha);
                Side? sourceSide = null;

                //Find any aid that is yet to be read as the source for conflicts.
                //  During an initial state write this will read context 0, and preset 1. Preset 0 will stay unaligned
                if (StateMachine.StartFittingAids.Left.FittingProgress != StateMachine.StartFittingAids.Right.FittingProgress)
                {
                    // When exactly one aid failed to read, the aid that did read becomes the
                    // source of truth for conflicts; if both or neither failed, the source stays
                    // unset.
                    var side = StateMachine.StartFittingAids.GetTrueSide(sfa => sfa.FittingProgress == FittingProgress.ReadError);
                    if (side.IsSingleSide())
                    {
                        sourceSide = side.ToSide().OtherSide();
                    }
                }

                if (leftVha.SupportsE2ECommunication() || rightVha.SupportsE2ECommunication())
                {
                    //Check preset indicies and remove false conflicts e.g. Left Context 1 with unmapped preset uses preset 0 for Context 0,
                    //              - so Left Context 1 preset 1 should be sent from the right side context 1 preset 1 there is a false conflict
                    var conflicts = binauralConflictManager.GetConflicts(sourceSide);
                    // A conflict counts here when it has no preset index, or one outside the left
                    // aid's mobile presets; only these need a resolution step.
                    var presetIndicesOutOfBounds = conflicts.Where(x => !x.PresetIndex.HasValue || !leftVha.PresetConfiguration.MobilePresets.Contains(x.PresetIndex.Value));

                    if (presetIndicesOutOfBounds.Any())
                    {
                        // With a known source side the conflicts are resolved silently from it;
                        // otherwise the clinician is asked on the UI thread to choose.
                        if (sourceSide.HasValue)
                        {
                            binauralConflictManager.ResolveConflicts(sourceSide.Value,sourceSide);
                        }
                        else if (NavigationResult.Succeeded != System.Windows.Application.Current.Dispatcher.Invoke(() => AppController.Instance.NavigateToFitting(FittingViewType.AidSettingsConflictResolutionMessage)))
                        {
                            // If the clinician does not complete the conflict page, the whole
                            // start fitting is cancelled.
                            return Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>());
                        }
                    }
                }
                else
                {
                    //Check for possible E2E conflicts when not communicating E2E
                    binauralConflictManager.GetConflicts(null);
                }

                //Check for voice indicator conflicts
                var indicatorConflicts = binauralConflictManager.GetIndicatorConflicts(sourceSide);
                if (indicatorConflicts.Any())
                {
                    // Voice indicator conflicts always need the clinician's choice, even when a
                    // source side is known.
                    if (NavigationResult.Succeeded != System.Windows.Application.Current.Dispatcher.Invoke(() => AppController.Instance.NavigateToFitting(FittingViewType.VoiceIndicatorsConflictResolutionMessage)))
                    {
                        return Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>());
                    }
                }
            }

            // Reached for monaural fittings and for binaural fittings once all conflicts are
            // settled.
            return Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<CheckForVoiceIndicatorUpdateState>());
        }
    }
}
