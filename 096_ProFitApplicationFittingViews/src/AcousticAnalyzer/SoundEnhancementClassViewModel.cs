/*
 * Serves as the base for sound enhancement classes. It passes None for both extra class types to
 * the comfort base and reports by default that the feature is not binaural-only.
 */
using ProFit.Application.FittingViews.CommonViewModels;


namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class SoundEnhancementClassViewModel : ComfortClassViewModel
    {
        public SoundEnhancementClassViewModel(AdjustmentClassType classType, bool allowCustomPrograms, IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context)
            : base(classType, allowCustomPrograms, wtsp, context, AdjustmentClassType.None, AdjustmentClassType.None)
        {
        }

        /// <summary>
        /// Subclasses override this to mark a feature as usable only binaurally.
        /// </summary>
        public virtual bool IsBinauralOnlyFeature { get => false; }

    }
}
