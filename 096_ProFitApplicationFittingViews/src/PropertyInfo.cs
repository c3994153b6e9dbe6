/*
 * Observable item that carries a name and an optional tooltip, along with visible, enabled and
 * selected flags.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Only IsSelected has a public setter, so outside this assembly only the selection can be
    /// changed, for example through a binding. The other flags and the tooltip stay internal.
    /// </summary>
    public class PropertyInfo : PropertyChangedViewModel
    {
        public PropertyInfo(string name, string tooltip, bool isVisible, bool isEnabled, bool isSelected)
        {
            Name = name;
            ToolTip = tooltip;
            IsVisible = isVisible;
            IsEnabled = isEnabled;
            IsSelected = isSelected;
        }

        /// <summary>
        /// This passes a null tooltip.
        /// </summary>
        public PropertyInfo(string name, bool isVisible, bool isEnabled, bool isSelected) : this(name, null, isVisible, isEnabled, isSelected) { }

        /// <summary>
        /// Name does not raise change notifications, so later changes to it are not seen by
        /// bindings.
        /// </summary>
        public string Name { get; internal set; }

        private string _toolTip;
        public string ToolTip
        {
            get { return _toolTip; }
            internal set { SetProperty(ref _toolTip, value, "ToolTip"); }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            internal set { SetProperty(ref _isEnabled, value, "IsEnabled"); }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            internal set { SetProperty(ref _isVisible, value, "IsVisible"); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }
    }
}
