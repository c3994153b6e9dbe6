/*
 * A ComboBox that can hide its drop-down arrow by changing parts of its applied template rather
 * than replacing the template. The HideArrowButton property is applied in two ways. The Loaded
 * handler pushes the current value once the visual tree exists, and the change callback applies
 * later changes at once, but only after load. HideArrow shrinks the second column of the Grid that
 * FindVisualDescendantByType returns, and collapses the Line and ContentPresenter found inside the
 * ToggleButton.
 */
using Zenrovio.Shared.Controls.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace ProFit.Controls.General.WPF
{
    public class HideableArrowComboBox : ComboBox
    {
        public HideableArrowComboBox() 
        {
            // Template descendants are not reachable before load, and the change callback skips
            // unloaded instances, so this handler is what applies a value set in XAML or before
            // load.
            this.Loaded += (object sender, RoutedEventArgs args) => { HideArrow(HideArrowButton); };
        }

        public bool HideArrowButton
        {
            get { return (bool)GetValue(HideArrowButtonProperty); }
            set { SetValue(HideArrowButtonProperty, value); }
        }

        public static readonly DependencyProperty HideArrowButtonProperty =
            DependencyProperty.Register("HideArrowButton", typeof(bool), typeof(HideableArrowComboBox), new FrameworkPropertyMetadata(false,
                new PropertyChangedCallback(
                    (o, e) =>
                    {
                        var visual = o as HideableArrowComboBox;
                        // Before load the change is not lost: the Loaded handler reads the current
                        // HideArrowButton value and applies it.
                        if (visual.IsLoaded)
                        {
                            visual.HideArrow((bool)e.NewValue);
                        }
                    }
                )
            )
        );

        private void HideArrow(bool hide)
        {
            var grid = this.FindVisualDescendantByType<Grid>();
            if (grid != null)
            {
                // Indexing column 1 needs the found Grid to have at least two columns. A width of
                // 0 collapses the arrow column and 17 restores it.
                grid.ColumnDefinitions[1].Width = hide ? new GridLength(0) : new GridLength(17);
            }

            var toggle = this.FindVisualDescendantByType<ToggleButton>();
            if (toggle != null)
            {
                var line = toggle.FindVisualDescendantByType<Line>();
                if (line != null)
                {
                    line.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                }

                var icon = toggle.FindVisualDescendantByType<ContentPresenter>();
                if (icon != null)
                {
                    icon.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }
    }
}
