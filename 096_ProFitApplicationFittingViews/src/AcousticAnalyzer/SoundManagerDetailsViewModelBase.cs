/*
 * Narrows the inherited sound classes to the comfort ones: noise cleaner, music classes, voice
 * booster and transient noise reduction. The comfort list is rebuilt when the view becomes active
 * and whenever the side changes, in both cases after the base class has done its own update.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public abstract class SoundManagerDetailsViewModelBase : AcousticAnalyzerDetailsViewModelBase
    {
        public SoundManagerDetailsViewModelBase(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp)
            : base(context, wtsp)
        { }

        protected override void SetActive()
        {
            // The base runs first so SoundClasses reflects the new state before filtering.
            base.SetActive();
            RefreshComfortSoundClasses();
        }

        protected override void OnSideChanged(System.EventArgs e)
        {
            base.OnSideChanged(e);
            RefreshComfortSoundClasses();
        }

        protected override void RefreshComfortSoundClasses()
        {
            // Cleared first so repeated refreshes do not add the same class twice.
            _comfortSoundClasses.Clear();

            // When SoundClasses is null the comfort list stays empty.
            if (SoundClasses != null)
            {
                foreach (SoundClassViewModel soundClass in SoundClasses)
                {
                    if (soundClass.ClassType == AdjustmentClassType.NoiseCleaner  ||
                        soundClass.ClassType == AdjustmentClassType.MusicClasses ||
                        soundClass.ClassType == AdjustmentClassType.VoiceBooster ||
                        soundClass.ClassType == AdjustmentClassType.TransientNoiseReduction)
                    {
						ComfortSoundClasses.Add(soundClass);
                    }
                }
            }
        }
    }
}
