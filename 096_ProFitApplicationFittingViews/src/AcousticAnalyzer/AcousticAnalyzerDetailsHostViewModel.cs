using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.Memories;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;


namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// View model for the acoustic analyzer details host
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AcousticAnalyzerDetailsHostViewModel : BinauralFittingViewModel
    {
        private readonly ICurrentMemoryIndexProvider _currentPresetIndexProvider;
        private ICommand _closeCommand;
        private bool _isLiveFitting;

        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;

        [ImportingConstructor]
        public AcousticAnalyzerDetailsHostViewModel(IFittingViewModelContext context,
            ICurrentMemoryIndexProvider currentPresetIndexProvider, IPresetSelectorViewModelFactory presetSelectorViewModelFactory,
            SoundManagerViewModel soundManagerViewModel)
            : base(context)
        {
            SoundManagerViewModel = soundManagerViewModel;

            _currentPresetIndexProvider = currentPresetIndexProvider;

            // The memory list is built once from the instrument's preset index at construction; it
            // does not follow later index changes. The same handler is attached to every item so
            // that checking one drives the current memory.
            this.Memories = presetSelectorViewModelFactory.CreateMemories(GetACurrentFittingInstrument().CurrentPresetIndex,
            new PropertyChangedEventHandler(PresetItem_PropertyChanged), true);
        }

        /// <summary>
        /// Determines if the preset is live selectable
        /// </summary>
        public bool IsLiveFitting
        {
            get { return _isLiveFitting; }
            set { SetProperty(ref _isLiveFitting, value, "IsLiveFitting"); }
        }

        /// <summary>
        /// Sound view model that hosts volume control
        /// </summary>
        public SoundManagerViewModel SoundManagerViewModel { get; private set; }

        /// <summary>
        /// View model for the content
        /// </summary>
        public IAcousticAnalyzerDetailsViewModel ContentViewModel { get; set; }

        /// <summary>
        /// Use to close the control
        /// </summary>
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand(ExecuteClose)); }
        }

        /// <summary>
        /// List of all presets
        /// </summary>
        public IEnumerable<MemorySelectorViewModel> Memories { get; set; }

        /// <summary>
        /// Raises the <seealso cref="PropertyChangedEventHandler"/> to any binders
        /// </summary>
        /// <param name="propertyName">name of the property that changed</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            // On a side change every memory item is given the new side and its checked state is
            // recomputed from the provider, so exactly the item matching the current memory index
            // ends up checked.
            if (propertyName == nameof(CurrentSide))
            {
                foreach (var presetItem in this.Memories)
                {
                    presetItem.CurrentSide = this.CurrentSide;
                    presetItem.IsChecked = (presetItem.MemoryIndex == _currentPresetIndexProvider.CurrentMemoryIndex);
                }
            }
            // Item states are updated before the base raises the notification, so binders reacting
            // to CurrentSide already see consistent memory items.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// sends a command to the parent view model pop up control to turn off the visibility
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteClose(object obj)
        {
            // The host does not hide itself; it only signals a listener, passing true in the event
            // arguments.
            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(true));
        }

        /// <summary>
        /// async void because it is an event handler; an exception thrown after the await cannot be
        /// caught by the caller.
        /// </summary>
        private async void PresetItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = sender as MemorySelectorViewModel;
            if (model is not null && e is not null)
            {
                // Only the transition to checked triggers a change, so the item being unchecked as
                // another is checked does not request a second memory switch.
                if (string.Equals(e.PropertyName, nameof(MemorySelectorViewModel.IsChecked), StringComparison.InvariantCulture) && model.IsChecked)
                {
                    // ConfigureAwait(false) means nothing after this await may touch UI-bound
                    // state, since it can resume off the UI thread.
                    await _currentPresetIndexProvider.SetCurrentMemoryIndexWithMediationAsync(model.MemoryIndex).ConfigureAwait(false);
                }
            }
        }
    }
}
