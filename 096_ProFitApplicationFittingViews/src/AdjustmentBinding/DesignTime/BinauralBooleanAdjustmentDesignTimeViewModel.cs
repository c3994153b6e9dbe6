using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding.DesignTime
{
    /// <summary>
    /// Design-time sample with independent active, left and right boolean view models.
    /// </summary>
    public class BinauralBooleanAdjustmentDesignTimeViewModel : PropertyChangedViewModel
    {
        public BinauralBooleanAdjustmentDesignTimeViewModel()
        {
            ActiveAdjustment = new BooleanAdjustmentDesignTimeViewModel();
            LeftAdjustment = new BooleanAdjustmentDesignTimeViewModel();
            RightAdjustment = new BooleanAdjustmentDesignTimeViewModel();
        }

        public BooleanAdjustmentDesignTimeViewModel ActiveAdjustment { get; }

        public BooleanAdjustmentDesignTimeViewModel RightAdjustment { get; }

        public BooleanAdjustmentDesignTimeViewModel LeftAdjustment { get; }
    }
}
