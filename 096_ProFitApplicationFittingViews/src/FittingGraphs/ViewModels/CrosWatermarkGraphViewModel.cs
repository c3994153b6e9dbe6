using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
  /// <summary>
  /// The MeasurementCurvesViewModel only have side as a property,
  /// however the cros watermark is at the left/right level which does not include Earmold
  /// </summary>
  public class CrosWatermarkGraphViewModel : PropertyChangedViewModel
  {
    /// <summary>
    /// Gets or sets the Side
    /// </summary>
    public FittingSide Side { get; set; }
  }
}
