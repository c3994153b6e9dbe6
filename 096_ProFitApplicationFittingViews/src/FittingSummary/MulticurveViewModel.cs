/*
 * View model for the multicurve dialog. It holds one graph view model for each side, with the
 * whole curve highlighted, and sets of memory selector buttons for right, left and binaural use.
 * The buttons come from the preset selector factory and all share one PropertyChanged handler.
 * Checking any button asks the memory index provider to switch to that button's memory. OkCommand
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Memories;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingSummary
{
    /// <summary>
    /// Multicurve viewmodel class.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MulticurveViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Supplies the starting memory index for the buttons and receives each change of memory a
        /// button requests.
        /// </summary>
        private readonly ICurrentMemoryIndexProvider _currentMemoryProvider;
        private readonly IWPFDialog _dialog;

        [ImportingConstructor]
        public MulticurveViewModel(
            IFittingViewModelContext context,
            FittingGraphViewModel rightGraph,
            FittingGraphViewModel leftGraph,
            ICurrentMemoryIndexProvider currentMemoryIndexProvider,
            IWPFDialog dialog,
            IPresetSelectorViewModelFactory presetSelectorViewModelFactory
        ) : base(context)
        {
            _dialog = dialog;
            OkCommand = new DelegateCommand(ExecuteOk);
            RightMulticurveGraphViewModel = rightGraph;
            LeftMulticurveGraphViewModel = leftGraph;
            _currentMemoryProvider = currentMemoryIndexProvider;
            // This call must come after _currentMemoryProvider is assigned, because it reads
            // CurrentMemoryIndex.
            CreateMemoryViewModels(presetSelectorViewModelFactory);

            // Either graph may be null; the highlight is set only on the graphs that exist.
            if (RightMulticurveGraphViewModel != null)
                RightMulticurveGraphViewModel.Multicurves.IsWholeCurveHighlighted = true;

            if (LeftMulticurveGraphViewModel != null)
                LeftMulticurveGraphViewModel.Multicurves.IsWholeCurveHighlighted = true;
        }

        public FittingGraphViewModel RightMulticurveGraphViewModel { get; }
        public FittingGraphViewModel LeftMulticurveGraphViewModel { get; }
        public IEnumerable<MemorySelectorViewModel> RightMemoryButtonViewModels { get; private set; }
        public IEnumerable<MemorySelectorViewModel> LeftMemoryButtonViewModels { get; private set; }
        public IEnumerable<MemorySelectorViewModel> BinauralMemoryButtonViewModels { get; private set; }
        public ICommand OkCommand { get; set; }

        private void CreateMemoryViewModels(IPresetSelectorViewModelFactory presetSelectorViewModelFactory)
        {
            // Without a factory all three button collections stay null.
            if (presetSelectorViewModelFactory == null)
                return;

            LeftMemoryButtonViewModels =
                presetSelectorViewModelFactory.CreateMemories(_currentMemoryProvider.CurrentMemoryIndex,
                    MemorySelectorViewModel_PropertyChanged);

            RightMemoryButtonViewModels =
                presetSelectorViewModelFactory.CreateMemories(_currentMemoryProvider.CurrentMemoryIndex,
                    MemorySelectorViewModel_PropertyChanged);

            // On a binaural fitting, or when the right set has at least as many buttons, the
            // binaural set reuses the right set. For example, right 4 and left 3 gives right.
            // Right 2 and left 4 on a single side gives left.
            if (CurrentSide == FittingSide.Binaural
                || RightMemoryButtonViewModels.Count() >= LeftMemoryButtonViewModels.Count())
            {
                BinauralMemoryButtonViewModels = RightMemoryButtonViewModels;
            }
            else
            {
                BinauralMemoryButtonViewModels = LeftMemoryButtonViewModels;
            }
        }

        private async void MemorySelectorViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if(!(sender is MemorySelectorViewModel memorySelectorViewModel))
                return;

            var propertyName = propertyChangedEventArgs.PropertyName;

            // Only IsChecked changes matter, and only a button becoming checked requests a switch;
            // a button becoming unchecked does nothing.
            if (string.Equals("IsChecked", propertyName, StringComparison.InvariantCulture))
            {
                if (memorySelectorViewModel.IsChecked)
                    await _currentMemoryProvider.SetCurrentMemoryIndexWithMediationAsync(memorySelectorViewModel.MemoryIndex).ConfigureAwait(false);
            }
        }

        public void ExecuteOk(object parameter)
        {
            // With no dialog injected, OK does nothing.
            _dialog?.PerformClose();
        }
    }
}
