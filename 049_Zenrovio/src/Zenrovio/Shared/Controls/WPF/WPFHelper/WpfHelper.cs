using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenrovio.Shared.Controls.WPF.WPFHelper
{
    /// <summary>
    /// Reports clicks on the elements of a visual tree whose Uid is among the tracked ones: EnumVisual walks the tree and
    /// hooks each such element; a left click on one sets ControlID to its Uid and raises ControlClicked.
    /// </summary>
    public class WpfHelper
    {
        private readonly HashSet<string> _trackedUids = new HashSet<string>(StringComparer.Ordinal);

        public event EventHandler ControlClicked;

        public string ControlID { get; private set; }

        public void AddControlUIDToTrack(string uid)
        {
            _trackedUids.Add(uid);
        }

        public void EnumVisual(DependencyObject visual)
        {
            if (visual is UIElement element && !string.IsNullOrEmpty(element.Uid) && _trackedUids.Contains(element.Uid))
            {
                element.PreviewMouseLeftButtonDown += Element_PreviewMouseLeftButtonDown;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                EnumVisual(VisualTreeHelper.GetChild(visual, i));
            }
        }

        private void Element_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlID = ((UIElement)sender).Uid;
            ControlClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
