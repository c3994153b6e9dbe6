/*
 * Design-time model for a binaural option adjustment, exposing active, left and right option
 * models. Each is a separate instance with its own empty choice list, created in the constructor
 * and never replaced, since the properties are get-only.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding.DesignTime
{
    public class BinauralOptionAdjustmentDesignTimeViewModel : PropertyChangedViewModel
    {
        public BinauralOptionAdjustmentDesignTimeViewModel()
        {
            ActiveAdjustment = new OptionAdjustmentDesignTimeViewModel();
            LeftAdjustment = new OptionAdjustmentDesignTimeViewModel();
            RightAdjustment = new OptionAdjustmentDesignTimeViewModel();
        }

        public OptionAdjustmentDesignTimeViewModel ActiveAdjustment { get; }

        public OptionAdjustmentDesignTimeViewModel RightAdjustment { get; }

        public OptionAdjustmentDesignTimeViewModel LeftAdjustment { get; }
    }
}
