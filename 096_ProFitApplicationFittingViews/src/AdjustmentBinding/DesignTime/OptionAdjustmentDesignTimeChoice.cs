/*
 * Design-time option choice holding a display name and selected and enabled flags as plain
 * auto-properties with no change notification.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding.DesignTime
{
    public class OptionAdjustmentDesignTimeChoice : PropertyChangedViewModel
    {
        public string Name { get; set; }

        public bool IsSelected { get; set; }

        public bool IsEnabled { get; set; }
    }
}
