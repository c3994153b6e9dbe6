/*
 * Builds one AccessoriesSideViewModel for each side the fitting model supports, keyed by side in a
 * Pair and fed from that side's fitting instruments. When both the right and left view models
 * exist, each one is given a reference to the other so it can reach its counterpart. IsSupported
 * is true if any side reports support. The Title and side accessors only read from the pair, and
 * disposal is passed on to every side view model.
 */
using System;
using System.Linq;
using ProFit.Framework.Components;

namespace ProFit.Application.TechnicalToolbox
{
    public class AccessoriesViewModel : SideAwareViewModel
    {
        private readonly Pair<AccessoriesSideViewModel> _accessoriesViewModels;

        public AccessoriesViewModel(MVC.FittingModel fittingModel)
            : base(fittingModel)
        {
            _accessoriesViewModels = new Pair<AccessoriesSideViewModel>();
            foreach(FittingSide fittingSide in FittingModel.SupportedSide.GetSingleSideIterator())
            {
                _accessoriesViewModels[fittingSide] = new AccessoriesSideViewModel(FittingModel.FittingInstruments[fittingSide]);
            }

            // The cross-link is made only when both sides were created. With a one-sided fitting,
            // the single side view model is left without a counterpart.
            if(RightAccessories != null && LeftAccessories != null)
            {
                RightAccessories.OtherSideAccessoriesSideViewModel = LeftAccessories;
                LeftAccessories.OtherSideAccessoriesSideViewModel = RightAccessories;
            }
        }

        /// <summary>
        /// The text for the title.
        /// </summary>
        public override string Title => "Accessories";

        /// <summary>
        /// Property indicating whether or not this ViewModel supports the passed in fitting model.
        /// </summary>
        public bool IsSupported => _accessoriesViewModels.Any(x => x.IsSupported);

        /// <summary>
        /// Gets the accessories view model for the right side.
        /// </summary>
        public AccessoriesSideViewModel RightAccessories => _accessoriesViewModels[FittingSide.Right];

        /// <summary>
        /// Gets the accessories view model for the left side.
        /// </summary>
        public AccessoriesSideViewModel LeftAccessories => _accessoriesViewModels[FittingSide.Left];

        /// <summary>
        /// Disposes each side view model that the constructor put into the pair.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            foreach(AccessoriesSideViewModel accessoriesSideViewModel in _accessoriesViewModels)
            {
                accessoriesSideViewModel.Dispose();
            }
        }
    }
}
