/*
 * Event data for a curve edit: the side, held by SideEventArgs, plus the spectra before and after.
 * FittingCurve passes null for a curve that was or becomes empty.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
  public class NGSidedCurvePointChangedEventArgs : SideEventArgs
  {
    public NGSidedCurvePointChangedEventArgs(FittingSide side, AudiogramSpectrum preChangeCurve, AudiogramSpectrum postChangeCurve)
      : base(side)
    {
      this.PreChangeCurve = preChangeCurve;
      this.PostChangeCurve = postChangeCurve;
    }

    public AudiogramSpectrum PreChangeCurve { get; }
    public AudiogramSpectrum PostChangeCurve { get; }
  }
}
