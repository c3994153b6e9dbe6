using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using System;
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Base view model for the acoustic analyzer details views
    /// </summary>
    public abstract class AcousticAnalyzerDetailsViewModelBase : SupportedSideAdjustmentFittingViewModel, IAcousticAnalyzerDetailsViewModel, ISoundClassProvider
    {
        private bool _isCurrentMemoryEnabled;
        private ObservableCollection<SoundClassViewModel> _soundClasses;
        /// <summary>
        /// Backing field of ComfortSoundClasses; assigning it directly bypasses the change
        /// notification raised by the property setter.
        /// </summary>
        public ObservableCollection<SoundClassViewModel> _comfortSoundClasses;

        /// <summary>
        /// The section title
        /// </summary>
        public abstract string DetailTitle { get; }

        /// <summary>
        /// Provider of translated synonyms used when building the sound class list
        /// </summary>
        protected IWinningTranslatedSynonymProvider WinningTranslatedSynonymProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcousticAnalyzerDetailsViewModelBase"/> class.
        /// </summary>
        /// <param name="context">context</param>
        protected AcousticAnalyzerDetailsViewModelBase(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp)
            : base(context)
        {
            WinningTranslatedSynonymProvider = wtsp;

            // Created once here so RefreshComfortSoundClasses can always clear it without a null
            // check.
            ComfortSoundClasses = new ObservableCollection<SoundClassViewModel>();
        }

        /// <summary>
        /// Determines if the current memory is enabled for fitting
        /// True if the current memory is enabled for fitting, false otherwise
        /// </summary>
        public bool IsCurrentMemoryEnabled
        {
            get { return _isCurrentMemoryEnabled; }
            set
            {
                // Adjustments are refreshed only when the value actually changes, not on every
                // assignment.
                if (SetProperty(ref _isCurrentMemoryEnabled, value, "IsCurrentMemoryEnabled"))
                {
                    RefreshAdjustmentViewModels();
                }
            }
        }

        /// <summary>
        /// The sound classes for the current context
        /// </summary>
        public ObservableCollection<SoundClassViewModel> SoundClasses
        {
            get { return _soundClasses; }
            set { SetProperty(ref _soundClasses, value, nameof(SoundClasses)); }
        }

        /// <summary>
        /// The comfort sound classes for the current context
        /// </summary>
        public ObservableCollection<SoundClassViewModel> ComfortSoundClasses
        {
            get { return _comfortSoundClasses; }
            set { SetProperty(ref _comfortSoundClasses, value, nameof(ComfortSoundClasses)); }
        }

        /// <summary>
        /// Refreshes the sound classes for use in displaying comfort class section
        /// </summary>
        protected virtual void RefreshSubSoundClasses()
        {
            RefreshComfortSoundClasses();
        }

        /// <summary>
        /// Refresh any and all <see cref="AdjustmentViewModel"/>s
        /// </summary>
        /// <remarks>
        /// Note: This method needs to be overridden for some views to ensure that certain properties are recalculated
        /// and also to ensure changing sides and switching back to the tab or window is not an issue
        /// </remarks>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            // SoundClasses stays null until CreateSoundClassList has run, so a refresh before
            // activation or a side change iterates nothing.
            foreach (var soundClassesViewModel in this.SoundClasses ?? new ObservableCollection<SoundClassViewModel>())
            {
                soundClassesViewModel.RefreshAdjustmentContexts(IsActive);
            }
        }

        /// <summary>
        /// Called when the view model is Activated
        /// </summary>
        /// <remarks>
        /// Many View Models fetch data from the Zenrovio.Proficient.Simulation when the view model is activated
        /// </remarks>
        protected override void SetActive()
        {
            // The sound class list is rebuilt before the comfort subset is derived from it, and
            // both before the base activation runs.
            this.CreateSoundClassList(WinningTranslatedSynonymProvider);
            RefreshSubSoundClasses();
            base.SetActive();
        }

        /// <summary>
        /// Raises the <see cref="ProFit.Application.FittingLogicCore.IFittingViewModel.SideChanged"/> event
        /// </summary>
        /// <param name="e">arguement for the event</param>
        /// <remarks>
        /// Needed to refresh the <see cref="AdjustmentDescription"/> and anything else that needs to change after the side did
        /// </remarks>
        protected override void OnSideChanged(EventArgs e)
        {
            // The list is rebuilt for the new side first, then the base raises SideChanged, and
            // adjustments are refreshed last so they see the new classes and side.
            this.CreateSoundClassList(WinningTranslatedSynonymProvider);
            RefreshSubSoundClasses();
            base.OnSideChanged(e);
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Refresh the comfort sound classes used to display this view's comfort class section
        /// </summary>
        protected virtual void RefreshComfortSoundClasses()
        {
            // The collection is cleared and refilled in place rather than replaced, so bindings
            // keep the same instance and see the changes.
            ComfortSoundClasses.Clear();

            if (SoundClasses != null)
            {
                foreach (var soundClass in SoundClasses)
                {
                    // Every class except Music counts as a comfort class; with five classes of
                    // which one is Music, four are added.
                    if (soundClass.ClassType != AdjustmentClassType.Music)
                    {
                        ComfortSoundClasses.Add(soundClass);
                    }
                }
            }

        }

        /// <summary>
        /// Explicit implementation lets the interface set the protected base activation state,
        /// which runs SetActive or SetInactive.
        /// </summary>
        bool IAcousticAnalyzerDetailsViewModel.IsActive
        {
            get { return base.IsActive; }
            set { base.IsActive = value; }
        }
    }
}
