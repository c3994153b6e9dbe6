/*
 * Small Windows Forms window that shows real-time data latency figures. A designer timer ticks
 * every 500 ms, and each tick writes the comm and UI thread delays of the bound fitting, formatted
 * with the current culture; the animation value is always shown as NA.
 */
using System;
using System.Windows.Forms;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.RealTimeCapture
{
    public partial class RealTimeDiagnostics : Form
    {
        public RealTimeDiagnostics()
        {
            InitializeComponent();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            FittingModel fittingModel = CurrentViewManager.Instance.BoundFittingState;
            // With no bound fitting model, the labels keep their previous text.
            if (fittingModel != null)
            {
                FittingLogicCore.RealTime.RealTimeManager realTimeManager = fittingModel.FittingDataManager.RealTimeManager;
                commLatencyValue.Text = realTimeManager.CommThreadRtdDelay.ToString(System.Globalization.CultureInfo.CurrentCulture);
                uiLatencyValue.Text = realTimeManager.UiThreadRtdDelay.ToString(System.Globalization.CultureInfo.CurrentCulture);
                animationLatencyValue.Text = "NA";
            }
        }
    }
}
