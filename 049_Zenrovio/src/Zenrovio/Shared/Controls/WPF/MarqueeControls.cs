using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Text that does not fit its width scrolls sideways (a marquee) while the pointer is over it;
    /// MarqueeComboBox and MarqueeButton show their content through one.
    /// </summary>
    public class MarqueeTextBlock : TextBlock
    {
        private readonly TranslateTransform _shift = new TranslateTransform();

        public MarqueeTextBlock()
        {
            TextTrimming = TextTrimming.None;
            RenderTransform = _shift;
            ClipToBounds = true;
            MouseEnter += (sender, e) => Scroll(true);
            MouseLeave += (sender, e) => Scroll(false);
        }

        private void Scroll(bool start)
        {
            var overflow = DesiredSize.Width > 0 && Parent is FrameworkElement parent ? DesiredSize.Width - parent.ActualWidth : 0;
            if (!start || overflow <= 0)
            {
                _shift.BeginAnimation(TranslateTransform.XProperty, null);
                _shift.X = 0;
                return;
            }

            _shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(0, -overflow, new Duration(System.TimeSpan.FromSeconds(overflow / 40)))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            });
        }
    }

    /// <summary>
    /// A combo box whose selected text, when too wide for it, is shown whole in its tooltip.
    /// </summary>
    public class MarqueeComboBox : ComboBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ToolTip = SelectionBoxItem?.ToString() is { Length: > 0 } text ? text : null;
        }
    }

    /// <summary>
    /// A button whose text content scrolls as a marquee when too wide (see MarqueeTextBlock).
    /// </summary>
    public class MarqueeButton : Button
    {
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is string text)
            {
                Content = new MarqueeTextBlock { Text = text };
            }
        }
    }
}
