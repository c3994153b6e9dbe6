/*
 * Code-behind for the capture display menu, letting the user recolour a captured curve by clicking
 * its colour rectangle. The clicked element's DataContext supplies the capture item. A colour
 * picker opens seeded with that item's current colour, and the chosen channels are written back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PRINOZO.Fitting.Services.RealTime;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.RealTime;
using Shared.Framework.Win32;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.RealTime
{
    public partial class CaptureDisplayMenu : System.Windows.Controls.UserControl
    {
        public CaptureDisplayMenu()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void OnColorRectangleButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RealTimeCaptureCompositeData realTimeCaptureCaptureItem = (sender as FrameworkElement).DataContext as RealTimeCaptureCompositeData;
            var colorVaues = ColorPickerHelper.ShowColorPicker(realTimeCaptureCaptureItem.CurveColor.A, realTimeCaptureCaptureItem.CurveColor.R, realTimeCaptureCaptureItem.CurveColor.G, realTimeCaptureCaptureItem.CurveColor.B);
            // An empty result, as from a cancelled picker, leaves CurveColor unchanged. The tuple
            // items are passed to FromArgb as alpha, red, green and blue, the same order they were
            // passed in.
            if (colorVaues.HasValue)
            {
                realTimeCaptureCaptureItem.CurveColor = System.Drawing.Color.FromArgb(colorVaues.Value.Item1, colorVaues.Value.Item2, colorVaues.Value.Item3, colorVaues.Value.Item4);
            }
        }

    }
}
