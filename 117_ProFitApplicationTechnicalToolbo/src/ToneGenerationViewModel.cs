using System.Collections.ObjectModel;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// The view model class used for handling the user interaction for the tone generation page.
    /// </summary>
    public class ToneGenerationViewModel : SideAwareViewModel
    {
        /// <summary>
        /// Gets the collection of the child view models (left and right).
        /// </summary>
        public ObservableCollection<ToneGenerationSideViewModel> ToneGenerationViewModels { get; }

        /// <summary>
        /// Title shown for the tone generation page.
        /// </summary>
        public override string Title => "Tone Generation";

        /// <summary>
        /// The constructor for this view model.
        /// </summary>
        /// <param name="fittingModel">The data model containing fitting status and data.</param>
        public ToneGenerationViewModel(FittingModel fittingModel) : base(fittingModel)
        {
            _toneGenerationViewModels = new Pair<ToneGenerationSideViewModel>();

            // One child per supported side, in the order the iterator yields them.
            foreach (var side in FittingModel.SupportedSide.GetSingleDormerex2SideIterator())
                _toneGenerationViewModels[side] = new ToneGenerationSideViewModel(FittingModel.FittingInstruments[side]);

            // Copies the pair into a collection for the view; later changes to the pair do not
            // show up here.
            ToneGenerationViewModels = new ObservableCollection<ToneGenerationSideViewModel>(_toneGenerationViewModels);
        }

        #region Private Member Variables

        private readonly Pair<ToneGenerationSideViewModel> _toneGenerationViewModels;

        #endregion
    }
}
