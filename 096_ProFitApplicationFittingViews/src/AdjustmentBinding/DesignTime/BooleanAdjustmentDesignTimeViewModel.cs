/*
 * Design-time boolean adjustment whose selected and enabled flags are plain auto-properties that
 * raise no change notification.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding.DesignTime
{
    public class BooleanAdjustmentDesignTimeViewModel : PropertyChangedViewModel
    {
        public bool IsSelected { get; set; }

        public bool IsEnabled { get; set; }
    }
}
