/*
 * Backs the sound enhancement details page. On refresh it filters the general sound classes down
 * to the Quiet class and the two noise reduction classes. It also finds the binaural noise
 * reduction view model in the host's sound manager and publishes it along with an availability
 * flag. The base class drives the refreshes by calling the overridden RefreshAdjustmentViewModels
 * and RefreshComfortSoundClasses.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// The view model for the std manager detail view
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SoundEnhancementDetailsViewModel : SoundManagerDetailsViewModelBase, IAcousticAnalyzerDetailsViewModel
    {
        private readonly SoundManagerViewModel _soundManagerViewModel;

        #region Binaural Noise Reduction
        private BinauralNoiseReductionClassViewModel _binauralNoiseReductionComfortClassViewModel;
        #endregion

        private ObservableCollection<SoundClassViewModel> _soundEnhancementClasses;

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        [ImportingConstructor]
        public SoundEnhancementDetailsViewModel(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp, AcousticAnalyzerDetailsHostViewModel hostViewModel)
            : base(context, wtsp)
        {
            // The sound manager is read once from the host, so later refreshes search the same
            // instance. The collection is created here so that the refresh can clear it without a
            // null check.
            this._soundManagerViewModel = hostViewModel.SoundManagerViewModel;            
            this.SoundEnhancementSoundClasses = new ObservableCollection<SoundClassViewModel>();
        }

        public override string DetailTitle
        {
            get { return UITranslator.GetString(ProFitStringKeys.SMA_DETAILS_ENHANCEMENT_HEADER); }
        }

        #region Binaural Noise Reduction
        public bool IsBinauralNoiseReductionAvailable
        {
            // This flag is derived from the field, so it only changes through the private setter
            // below, which raises its notification.
            get { return this._binauralNoiseReductionComfortClassViewModel != null; }
        }

        public BinauralNoiseReductionClassViewModel BinauralNoiseReductionComfortClassViewModel
        {
            get 
            {
                return this._binauralNoiseReductionComfortClassViewModel; 
            } 
            private set
            {
                // SetProperty returns true only when the value actually changed. Only then is the
                // derived IsBinauralNoiseReductionAvailable flag re-announced.
                if (this.SetProperty(ref this._binauralNoiseReductionComfortClassViewModel, value, () => this.BinauralNoiseReductionComfortClassViewModel))
                {
                    this.OnPropertyChanged(() => this.IsBinauralNoiseReductionAvailable);
                }
            }
        }
        #endregion
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            // The base refresh runs first. The first enhancement class of type
            // BinauralNoiseReduction is then chosen. If none exists, or it is not a
            // BinauralNoiseReductionClassViewModel, the property becomes null and the feature is
            // reported as unavailable.
            var binNRViewModel = this._soundManagerViewModel.SoundEnhancementClasses.FirstOrDefault(sc => sc.ClassType == AdjustmentClassType.BinauralNoiseReduction);
            this.BinauralNoiseReductionComfortClassViewModel = binNRViewModel as BinauralNoiseReductionClassViewModel;

        }

        public ObservableCollection<SoundClassViewModel> SoundEnhancementSoundClasses
        {
            get { return this._soundEnhancementClasses; }
            set { this.SetProperty(ref this._soundEnhancementClasses, value, () => this.SoundEnhancementSoundClasses); }
        }
        protected override void RefreshComfortSoundClasses()
        {
            // The comfort refresh is redirected so that this page lists only its enhancement
            // classes.
            this.RefreshSoundEnhancementSoundClasses();
        }
        private void RefreshSoundEnhancementSoundClasses()
        {
            // The same collection instance is cleared and refilled, so bound lists keep their
            // reference. If SoundClasses is null, the list stays empty.
            this.SoundEnhancementSoundClasses.Clear();            
            if (this.SoundClasses != null)
            {
                foreach (SoundClassViewModel scViewModel in this.SoundClasses)
                {
                    // Quiet, BinauralNoiseReduction and MonauralNoiseReduction are kept in their
                    // source order. Any other class type is skipped.
                    switch (scViewModel.ClassType)
                    {
                        case AdjustmentClassType.Quiet:
                        case AdjustmentClassType.BinauralNoiseReduction:
                        case AdjustmentClassType.MonauralNoiseReduction:
                            this.SoundEnhancementSoundClasses.Add(scViewModel);
                            break;
                        default:
                            break;
                    }                    
                }
            }
            // Raised even though the collection instance is unchanged, so bindings on the property
            // itself re-read it after a refill.
            this.OnPropertyChanged(nameof(this.SoundEnhancementSoundClasses));
        }

        /// <summary>
        /// The explicit interface implementation forwards to the base IsActive, so both views share
        /// one state.
        /// </summary>
        bool IAcousticAnalyzerDetailsViewModel.IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                base.IsActive = value;
            }
        }
    }
}
