using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Popup content that sets one option adjustment along a range: a header, the adjustment's choices in a row
    /// between a left and a right label (one selectable button each, bound to the active adjustment's choices), and
    /// an optional footnote. The sound manager opens it for a sound class's switching speed.
    /// </summary>
    public class PopupSingleOptionRange : UserControl
    {
        private readonly TextBlock _header = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.Bold, Margin = new Thickness(8, 8, 8, 4) };
        private readonly TextBlock _leftLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 4, 0) };
        private readonly TextBlock _rightLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 8, 0) };
        private readonly TextBlock _footnote = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 10, Margin = new Thickness(8, 4, 8, 8), Visibility = Visibility.Collapsed };
        private readonly ItemsControl _choices = new ItemsControl { VerticalAlignment = VerticalAlignment.Center };
        private BinauralOptionAdjustmentCompositeViewModel _adjustment;
        private bool _showFootnote;

        public PopupSingleOptionRange()
        {
            var panelFactory = new FrameworkElementFactory(typeof(StackPanel));
            panelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            _choices.ItemsPanel = new ItemsPanelTemplate(panelFactory);

            // One button per choice: it shows the choice's name and tooltip, is usable while the choice is enabled
            // and selects the choice when checked.
            var buttonFactory = new FrameworkElementFactory(typeof(RadioButton));
            buttonFactory.SetValue(RadioButton.GroupNameProperty, "PopupSingleOptionRange" + GetHashCode());
            buttonFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));
            buttonFactory.SetBinding(ContentControl.ContentProperty, new Binding(nameof(IOptionAdjustmentChoice.Name)));
            buttonFactory.SetBinding(FrameworkElement.ToolTipProperty, new Binding(nameof(IOptionAdjustmentChoice.ToolTip)));
            buttonFactory.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(IOptionAdjustmentChoice.IsEnabled)) { Mode = BindingMode.OneWay });
            buttonFactory.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(nameof(IOptionAdjustmentChoice.IsSelected)) { Mode = BindingMode.TwoWay });
            _choices.ItemTemplate = new DataTemplate { VisualTree = buttonFactory };

            var range = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
            DockPanel.SetDock(_leftLabel, Dock.Left);
            DockPanel.SetDock(_rightLabel, Dock.Right);
            range.Children.Add(_leftLabel);
            range.Children.Add(_rightLabel);
            range.Children.Add(_choices);

            var layout = new StackPanel();
            layout.Children.Add(_header);
            layout.Children.Add(range);
            layout.Children.Add(_footnote);
            Content = new Border { Child = layout, Background = SystemColors.ControlBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
        }

        public string HeaderText
        {
            get { return _header.Text; }
            set { _header.Text = value; }
        }

        public string LeftLabelText
        {
            get { return _leftLabel.Text; }
            set { _leftLabel.Text = value; }
        }

        public string RightLabelText
        {
            get { return _rightLabel.Text; }
            set { _rightLabel.Text = value; }
        }

        public string Footnote
        {
            get { return _footnote.Text; }
            set { _footnote.Text = value; }
        }

        public bool ShowFootnote
        {
            get { return _showFootnote; }
            set
            {
                _showFootnote = value;
                _footnote.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The adjustment whose active side's choices the buttons show; null shows none.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel Adjustment
        {
            get { return _adjustment; }
            set
            {
                _adjustment = value;
                _choices.ItemsSource = value?.ActiveAdjustment?.AvailableChoices;
            }
        }
    }
}
