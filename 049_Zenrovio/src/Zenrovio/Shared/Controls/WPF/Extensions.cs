using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Helpers on WPF types: running an action on a dispatcher after a delay, and a brush's grey
    /// (unsaturated) form for disabled sides.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Runs the action once on the dispatcher's thread when the delay has passed.
        /// </summary>
        public static void DelayInvoke(this Dispatcher dispatcher, TimeSpan delay, Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var timer = new DispatcherTimer(priority, dispatcher) { Interval = delay };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        /// <summary>
        /// A new brush of the colour's luminance (ITU-R BT.601 weights), keeping its alpha.
        /// </summary>
        public static SolidColorBrush RemoveSaturation(this SolidColorBrush brush)
        {
            var color = brush.Color;
            var grey = (byte)Math.Round(0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
            return new SolidColorBrush(Color.FromArgb(color.A, grey, grey, grey)) { Opacity = brush.Opacity };
        }

        /// <summary>
        /// A bitmap of the control as laid out, at the given resolution (96 is one pixel per
        /// device-independent unit).
        /// </summary>
        public static System.Windows.Media.Imaging.RenderTargetBitmap BuildRenderTargetBitmapOfControl(this System.Windows.FrameworkElement control, double dpi)
        {
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
                Math.Max(1, (int)Math.Ceiling(control.ActualWidth * dpi / 96d)),
                Math.Max(1, (int)Math.Ceiling(control.ActualHeight * dpi / 96d)),
                dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(control);
            return bitmap;
        }
    }
}
