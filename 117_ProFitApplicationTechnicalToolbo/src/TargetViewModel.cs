/*
 * Holds one target view model per fitting side under the fixed title "Targets". The constructor
 * creates a TargetSideViewModel for each single side yielded from the model's supported side,
 * using that side's fitting instrument. LeftTarget and RightTarget read the resulting pair by
 * side.
 */
using ProFit.Application.MVC;
using ProFit.Framework.Components;

namespace ProFit.Application.TechnicalToolbox
{
    public class TargetViewModel : SideAwareViewModel
    {
        public override string Title => "Targets";

        public TargetSideViewModel LeftTarget => _targetViewModels[FittingSide.Left];

        public TargetSideViewModel RightTarget => _targetViewModels[FittingSide.Right];

        public TargetViewModel(FittingModel fittingModel) : base(fittingModel)
        {
            _targetViewModels = new Pair<TargetSideViewModel>();

            foreach (FittingSide side in FittingModel.SupportedSide.GetSingleSideIterator())
                _targetViewModels[side] = new TargetSideViewModel(FittingModel.FittingInstruments[side]);
        }

        private readonly Pair<TargetSideViewModel> _targetViewModels;
    }
}
