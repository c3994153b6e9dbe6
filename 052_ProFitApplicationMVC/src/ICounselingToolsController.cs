/*
 * Declares the counseling-tools controller: access to its model, the hearing loss simulator view
 * and navigation to it, playback keyed by a string sound type, sound setup and teardown, and
 * per-side effect updates.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.MVC
{
    public interface ICounselingToolsController
    {
        ICounselingToolsModel AbstractModel { get; }

        IHearingLossSimulatorView GetHearingLossSimulatorView();

        void OnTogglePlayStopSound(string hearingLossSimulatorSoundType);

        void StopAll();

        event EventHandler StopAnimating;

        bool IsSoundPlaying(string hearingLossSimulatorSoundType);

        void StopSound(string hearingLossSimulatorSoundType);

        bool CanCreateHearingLossSimulatorReport { get; }

        NavigationResult NavigateToHearingLossSimulator();

        void InitializeSounds();

        void UninitializeSounds();

        event EventHandler UpdateEffectEvent;

        /// <summary>
        /// Takes both the side and its audiogram; DisableEffect is the counterpart that needs only
        /// the side.
        /// </summary>
        void UpdateEffect(FittingSide currentSide, FittingAudiogram currentAudiogram);

        void DisableEffect(FittingSide currentSide);
    }
}
