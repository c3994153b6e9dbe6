using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main.Managers;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Helpers.SoundEnvironments;

namespace ProFit.Application.Main
{
    /// <summary>
    /// The counseling tools controller as the application creates it (ProFitController); the sound
    /// environment manager knows the counseling tools by it when they are the top controller. The hearing
    /// loss simulator's sounds and effect go to the media player: the sounds through MediaPlayerManager's
    /// simulator player, the effect through HearingLossEffectManager.
    /// </summary>
    public class ProFitCounselingToolsController : CounselingToolsController
    {
        public override NavigationResult NavigateToHearingLossSimulator()
        {
            var result = NavigateToView(CounselingToolsViewType.HearingLossSimulator);
            if (result == NavigationResult.Succeeded)
            {
                _thisControllerHasAlreadyBeenToHearingLossSimulator = true;
            }

            return result;
        }

        /// <summary>
        /// The simulator's sounds are scene files in the configuration folder, one WAV file a sound type.
        /// </summary>
        private static string GetSoundFilePath(string hearingLossSimulatorSoundType)
        {
            return Path.Combine(PathHelpers.GetExecutingPath(), "HearingLossSimulator", hearingLossSimulatorSoundType + ".wav");
        }

        protected override void PlaySound(string hearingLossSimulatorSoundType)
        {
            if (IsSoundPlaying(hearingLossSimulatorSoundType))
            {
                return;
            }

            MediaPlayerManager.Instance.PlayHearingLossSimulatorSoundFile(GetSoundFilePath(hearingLossSimulatorSoundType));
            base.PlaySound(hearingLossSimulatorSoundType);
            // The simulator's view model answers with the effect of the audiogram it shows.
            OnUpdateEffect();
        }

        public override void StopSound(string hearingLossSimulatorSoundType)
        {
            if (IsSoundPlaying(hearingLossSimulatorSoundType))
            {
                MediaPlayerManager.Instance.StopHearingLossSimulatorSoundFile(GetSoundFilePath(hearingLossSimulatorSoundType));
            }

            base.StopSound(hearingLossSimulatorSoundType);
        }

        public override void StopAll()
        {
            MediaPlayerManager.Instance.StopAllHearingAidSimulatorSoundFiles();
            base.StopAll();
        }

        /// <summary>
        /// The simulator's screen is shown: it starts with no sound playing.
        /// </summary>
        public override void InitializeSounds()
        {
            StopAll();
        }

        /// <summary>
        /// The simulator's screen is left: its sounds stop.
        /// </summary>
        public override void UninitializeSounds()
        {
            StopAll();
        }

        public override void UpdateEffect(FittingSide currentSide, FittingAudiogram currentAudiogram)
        {
            var audiogram = currentAudiogram == null ? null
                : new Pair<IAudiogram>(currentAudiogram.AudiogramForSide(Side.Left), currentAudiogram.AudiogramForSide(Side.Right));
            HearingLossEffectManager.RefreshEffect(true, audiogram, currentSide);
        }

        public override void DisableEffect(FittingSide currentSide)
        {
            HearingLossEffectManager.RefreshEffect(false, null, currentSide);
        }
    }
}
