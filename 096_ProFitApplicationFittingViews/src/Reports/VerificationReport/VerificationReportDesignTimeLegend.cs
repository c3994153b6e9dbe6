/*
 * Supplies a fixed legend for showing the verification report in a designer. The constructor
 * builds five display options. Each is always available through its () => true delegate, and every
 * one gets the same IsCurveShown and ShowCurve methods as its shown-state query and its toggle.
 */
using System.Collections.Generic;
using ProFit.Application.FittingViews.RealTime;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     View model for the graph legend, used at design time only
    /// </summary>
    public class VerificationReportDesignTimeLegend : IDisplayOptionsInfoProvider
    {
        /// <summary>
        ///     Initializes an instance of the<see cref="VerificationReportDesignTimeLegend" /> class.
        /// </summary>
        public VerificationReportDesignTimeLegend()
        {
            var options = new List<DisplayOptionInfo>();
            options.Add(new DisplayOptionInfo(DisplayOption.AudiometricThresholds, "Audiometric Thresholds",
                () => true, IsCurveShown, ShowCurve));
            options.Add(new DisplayOptionInfo(DisplayOption.LoudTarget, "Loud Target", () => true,
                IsCurveShown, ShowCurve));
            options.Add(new DisplayOptionInfo(DisplayOption.SoftTarget, "Soft Target", () => true,
                IsCurveShown, ShowCurve));
            options.Add(new DisplayOptionInfo(DisplayOption.MaxOutput, "Max Output", () => true, IsCurveShown,
                ShowCurve));
            options.Add(new DisplayOptionInfo(DisplayOption.AverageTarget, "Moderate Target", () => true,
                IsCurveShown, ShowCurve));

            DisplayOptions = options;
        }

        /// <inheritdoc />
        public IEnumerable<DisplayOptionInfo> DisplayOptions { get; }

        /// <summary>
        /// Four of the listed options report as shown. Moderate Target (AverageTarget) falls to the
        /// default and reports false. NoiseFloor answers true, though no option for it is built.
        /// </summary>
        private bool IsCurveShown(DisplayOption displayOption)
        {
            switch (displayOption)
            {
                case DisplayOption.AudiometricThresholds:
                case DisplayOption.MaxOutput:
                case DisplayOption.LoudTarget:
                case DisplayOption.SoftTarget:
                case DisplayOption.NoiseFloor:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Requests to show or hide a curve are ignored, so the shown state stays as IsCurveShown
        /// reports it.
        /// </summary>
        private void ShowCurve(DisplayOption displayOption, bool display)
        {
        }
    }
}
