using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
	/// <summary>
    /// Represents the adjustment model for fast compressor strength in the acoustic analyzer.
    /// </summary>
    public class FastCompressorClassViewModel : SoundEnhancementClassViewModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="allowCustomPrograms">Whether or not two different shared presets are allowed.
        /// This could be false for monaural and remote fittings where editing of shared presets is not allowed.</param>
        /// <param name="wtsp">WinningTranslatedSynonymProvider</param>
        /// <param name="context">Fitting context</param>
        public FastCompressorClassViewModel(bool allowCustomPrograms, 
            IWinningTranslatedSynonymProvider wtsp,
            IFittingViewModelContext context) :
            base(AdjustmentClassType.FastCompressorStrength, 
            allowCustomPrograms, wtsp, context)
        {
        }

        /// <value>
        /// Whether or not this view should only be visible in a binaural fitting.
        /// </value>
        public override bool IsBinauralOnlyFeature
        {
            get
            {
                // Always true, so this view only appears in binaural fittings.
                return true;
            }
        }

        /// <summary>
        /// The view model factory that will be used when building monaural adjustments.
        /// </summary>
        /// <returns>The view model factory</returns>
        protected override IUpDownAdjustmentViewModelFactory<T> GetUpDownAdjustmentViewModelFactory<T>()
        {
            // No position sequence is set here; only transactional commands are switched on.
            return new MoveNextUpDownAdjustmentViewModelFactory<T>()
            {
                UseTransactionalCommands = true
            };
        }
    }
}
