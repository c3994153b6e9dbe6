using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Utils;
using ProFit.Framework.Preferences.UserPreferences; 
using ProFit.Framework.Components; 
using System;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Represents the view model for the comfort class detail view
    /// for fast compressor strength
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FastCompressorDetailsViewModel : SoundManagerComfortDetailsViewModel
    {
        private ObservableCollection<SoundClassViewModel> _fastCompressorClasses;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">The fitting view context</param>
        /// <param name="wtsp">The active winning translated synonym provider</param>
        /// <param name="currentMemoryIndexProvider">The current memory index provider</param>
        [ImportingConstructor]
        public FastCompressorDetailsViewModel(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp, ICurrentMemoryIndexProvider currentMemoryIndexProvider) :
            base(context, wtsp, currentMemoryIndexProvider)
        {
            // The collection is created once and then cleared and refilled, so bindings keep the
            // same instance.
            FastCompressorClasses = new ObservableCollection<SoundClassViewModel>();
        }

        /// <value>
        /// Gets the text of the detail comfort class.
        /// </value>
        public override string DetailTitle
        {
            get
            {
                return WinningTranslatedSynonymProvider.GetWinningTranslatedSynonym(Synonyms.FastCompressorStrength);
            }
        }

        /// <summary>
        /// Method that gets called when the current memory index changes
        /// </summary>
        private void HandleCurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // Both names are raised as strings, so renaming those properties silently breaks these
            // notifications.
            this.OnPropertyChanged("IsEitherSideAMusicMemory");
            this.OnPropertyChanged("IsRemoteFittingOrCustomPreset");
        }

        /// <summary>
        /// Gets/Sets the FastCompressorClasses which will be shown on this
        /// menu page
        /// </summary>
        public ObservableCollection<SoundClassViewModel> FastCompressorClasses
        {
            get { return _fastCompressorClasses; }
            set { SetProperty(ref _fastCompressorClasses, value); }
        }

        /// <summary>
        /// Method to refresh comfort sound classes
        /// </summary>
        protected override void RefreshComfortSoundClasses()
        {
            // Cleared first so the refill never leaves duplicates; if SoundClasses is null the
            // list stays empty.
            FastCompressorClasses.Clear();
            if (SoundClasses != null)
            {
                foreach (var soundClass in SoundClasses)
                {
                    // Only fast compressor strength classes are shown on this page.
                    if (soundClass.ClassType == AdjustmentClassType.FastCompressorStrength)
                    {
                        FastCompressorClasses.Add(soundClass);
                    }
                }
            }
            // Raised even though the collection instance did not change, so bindings re-read it.
            OnPropertyChanged(nameof(this.FastCompressorClasses));
        }
    }
}
