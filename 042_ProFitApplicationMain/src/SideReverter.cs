using System;
using System.Diagnostics.CodeAnalysis;
using ProFit.Application.FittingViews;
using ProFit.Framework.Components;

namespace ProFit.Application.Main
{
    /// <summary>
    /// This class is a composite class that activates a specific component and takes care of reverting the 
    /// global context and deactivating the component at the end of the operation
    /// </summary>
    public class SideReverter
    {
        private readonly BinauralFittingViewModel _ViewModel;
        private FittingSide _OriginalSide;
        private bool _UserChangedSides;

        public SideReverter(BinauralFittingViewModel viewModel)
        {
            _ViewModel = viewModel;
        }

        public void ActivateViewModel()
        {
            _OriginalSide = _ViewModel.CurrentSide;
            _ViewModel.IsActive = true;
            _UserChangedSides = false;
            // Subscribe only after recording the side, so that only side changes made while the
            // panel is active count as user switches.
            _ViewModel.SideChanged += _ViewModel_SideChanged;
        }
        public void RevertSideAndDeactivateViewModel()
        {
            // Unsubscribe first, so that the side restored below is not counted as a user switch.
            _ViewModel.SideChanged -= _ViewModel_SideChanged;
            _ViewModel.IsActive = false;
            // Restore only when no SideChanged arrived while active and the side actually differs.
            if ((!_UserChangedSides) && (_ViewModel.CurrentSide != _OriginalSide))
            {
                _ViewModel.CurrentSide = _OriginalSide;
            }
        }
        private void _ViewModel_SideChanged(object sender, EventArgs e)
        {
            _UserChangedSides = true;
        }

    }
}
