using System;
using ProFit.Application.FittingViews.TableView;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Tinnitus.TableControl
{
  public class TinnitusSingleCellViewModel : SingleCellViewModel
  {
    private int _frequency;
    private double _value;

    public TinnitusSingleCellViewModel(FittingSide side, int frequency, CellSelectionInfo cellSelectionInfo)
      : base(cellSelectionInfo, FormattableString.Invariant($"TinnitusSingleCell_{side}_{frequency}"))
    {
      _frequency = frequency;
    }

    // Note we are rounding this value in the library for the immediate MTA use-case. This can
    // undergo further investigation to implement a more fundamental presenation that delegates
    // conversion from Hz to a human-friendly scale.
    public override double Value
    {
      get { return Math.Round(_value, 0); }
      set { SetProperty(ref _value, value); }
    }

    public override int Frequency
    {
      get { return _frequency; }
    }
  }
}
