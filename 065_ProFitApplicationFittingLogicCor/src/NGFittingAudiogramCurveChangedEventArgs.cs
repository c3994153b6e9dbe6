/*
 * Extends the sided curve-change event args with the type of audiogram curve that changed. The
 * side and both curves are either copied from existing args or given directly. The class also
 * declares its own PointChanged event, which a private method raises with plain sided args
 * carrying the inherited Side.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using Shared.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore
{
  /// <summary>
  /// Provides event data for curve editing events, including which audiogram curve changed.
  /// </summary>
  public class NGFittingAudiogramCurveChangedEventArgs : NGSidedCurvePointChangedEventArgs
  {
    public FittingAudiogramCurveType FittingAudiogramCurveType { get; }

    /// <summary>
    /// Reads Side and both curves from e, so e must not be null.
    /// </summary>
    public NGFittingAudiogramCurveChangedEventArgs(NGSidedCurvePointChangedEventArgs e, FittingAudiogramCurveType fittingAudiogramCurveType)
      : base(e.Side, e.PreChangeCurve, e.PostChangeCurve)
    {
      this.FittingAudiogramCurveType = fittingAudiogramCurveType;
    }

    /// <summary>
    /// The argument order differs from the base constructor: the two curves come first and the side
    /// third.
    /// </summary>
    public NGFittingAudiogramCurveChangedEventArgs(AudiogramSpectrum preChangeCurve, AudiogramSpectrum postChangeCurve, FittingSide side, FittingAudiogramCurveType fittingAudiogramCurveType)
     : base(side, preChangeCurve, postChangeCurve)
    {
      this.FittingAudiogramCurveType = fittingAudiogramCurveType;
    }

    #region PointChanged Event
    private WeakMulticastDelegate<EventHandler> _PointChanged;

    [WeakEvent("_PointChanged")]
    public event EventHandler PointChanged
    {
      add
      {
        WeakMulticastDelegate<EventHandler>.Add(ref _PointChanged, value);
      }

      remove
      {
        WeakMulticastDelegate<EventHandler>.Remove(ref _PointChanged, value);
      }
    }

    private void OnPointChanged(AudiogramSpectrum preChangeCurve, AudiogramSpectrum postChangeCurve)
    {
      _PointChanged?.Invoke(this, new NGSidedCurvePointChangedEventArgs(Side, preChangeCurve, postChangeCurve));
    }
    #endregion
  }
}
