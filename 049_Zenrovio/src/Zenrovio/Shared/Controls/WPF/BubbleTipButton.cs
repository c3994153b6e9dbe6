using System.Windows.Input;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// An information button: a click opens its bubble tip, the next click closes it.
    /// </summary>
    public class BubbleTipButton : BubbleTipTarget
    {
        public BubbleTipButton()
        {
            Focusable = true;
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            IsBubbleTipOpen = !IsBubbleTipOpen;
            e.Handled = true;
        }
    }
}
