/*
 * Holds one self-check row for display: a description and, separately for left and right, support
 * and baseline flags, whether a result exists, the integer result and a tooltip.
 */
namespace ProFit.Application.FittingViews.SelfCheck;


public class SelfCheckResult : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel
{
    public string Description { get; set; }

    public bool IsLeftSupported { get; set; }
    public bool IsLeftBaselineSet { get; set; }
    public bool HasLeftResult { get; set; }
    public int LeftResult { get; set; }
    public string LeftToolTip { get; set; }

    public bool IsRightSupported { get; set; }
    public bool IsRightBaselineSet { get; set; }
    public bool HasRightResult { get; set; }
    public int RightResult { get; set; }
    public string RightToolTip { get; set; }
}
