/*
 * A selectable remote-control choice that carries its type, display name, tooltip and an image
 * resource URI. It raises SelectionChanged whenever IsSelected is assigned.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using System;
using PRINOZO.VirtualFitting.Features.Accessories;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{   
    public class RemoteControlOption : PropertyChangedViewModel
    {
        bool _isSelected;

        public RemoteControlOption(RemoteControlType type, string text, string toolTip, string image)
        {
            this.RemoteControlType = type;
            this.Name = text;
            this.ToolTip = toolTip;
            // The image name is appended to a fixed resource folder, so an argument of remote.png
            // resolves to remote.png in the WirelessConfiguration/Images folder of the ProFit.App
            // assembly.
            this.Image = new Uri("pack://application:,,,/ProFit.App;component/WirelessConfiguration/Images/" + image);
        }
       
        public RemoteControlType RemoteControlType { get; }

        public string Name { get; }

        public string ToolTip { get; }

        
        public Uri Image { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value, nameof(this.IsSelected));
                // The result of SetProperty is ignored, so SelectionChanged fires on every
                // assignment, including one that repeats the current value.
                this.OnSelectionChanged();
            }
        }

        public event EventHandler SelectionChanged;

        private void OnSelectionChanged()
        {
            this.SelectionChanged?.Invoke(this, new EventArgs());
        }
    }
}
