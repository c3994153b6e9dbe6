/*
 * Wraps one side's AudiogramSpectrum for editing and reports each edit through PointChanged with
 * the curve before and after. Add, Remove and the indexer setter never modify the current
 * spectrum; each builds a new AudiogramSpectrum from a point list and replaces Curve. A null Curve
 * stands for an empty curve, and the read accessors map it to zero, an empty list or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Shared.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
  public class FittingCurve
  {
    private WeakMulticastDelegate<EventHandler> _PointChanged;
    /// <summary>
    /// This is a plain flag, not a counter: one Resume ends any number of Suspends, and events
    /// skipped while suspended are not raised later.
    /// </summary>
    private bool _SuspendPointChanged = false;

    #region FittingCurve

    public FittingCurve(AudiogramSpectrum curve, Side side)
    {
      Curve = curve;
      this.Side = side.ToFittingSide();
    }
    #endregion

    #region PointChanged Event
    public FittingSide Side { get; }
    public AudiogramSpectrum Curve { get; private set; }

    /// <summary>
    /// The level is truncated to int, so 42.7 is stored as 42, and the point is appended without
    /// checking for an existing frequency.
    /// </summary>
    public void Add(int frequency, double level)
    {
      AudiogramSpectrum oldcurve = null;
      oldcurve = (Curve == null) ? null : new AudiogramSpectrum(Curve.Points);

      var points = Curve?.Points.ToList() ?? new List<AudiogramPoint>();
      points.Add(new AudiogramPoint(frequency, (int)level));

      Curve = new AudiogramSpectrum(points);
      OnPointChanged(oldcurve, Curve);
    }

    public void Add(int frequency, double level, AudiogramPointType audiogramPointType)
    {
      AudiogramSpectrum oldcurve = null;

      oldcurve = (Curve == null) ? null : new AudiogramSpectrum(Curve.Points);

      var points = Curve?.Points.ToList() ?? new List<AudiogramPoint>();
      points.Add(new AudiogramPoint(frequency, (int)level, audiogramPointType));

      Curve = new AudiogramSpectrum(points);
      OnPointChanged(oldcurve, Curve);
    }

    /// <summary>
    /// Drops every point at that frequency; removing the last point leaves Curve null. Nothing
    /// happens when Curve is already null.
    /// </summary>
    public void Remove(int frequency)
    {
      if (Curve == null)
      {
        return;
      }

      var oldcurve = new AudiogramSpectrum(Curve.Points);

      var points = Curve.Points.Where(x => x.Frequency != frequency).ToArray();
      Curve = (points.Length == 0) ? null : new AudiogramSpectrum(points);
      OnPointChanged(oldcurve, Curve);
    }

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
      if (_SuspendPointChanged)
      {
        return;
      }

      _PointChanged?.Invoke(this, new NGSidedCurvePointChangedEventArgs(Side, preChangeCurve, postChangeCurve));
    }

    public void SuspendPointChanged()
    {
      _SuspendPointChanged = true;
    }

    public void ResumePointChanged()
    {
      _SuspendPointChanged = false;
    }
    #endregion
    #region Curve Accessors

    /// <summary>
    /// Throws when the frequency is absent or Curve is null.
    /// </summary>
    public double this[int frequency]
    {
      get
      {
        if ((Curve != null) && Curve.TryGetValue(frequency, out var p))
        {
          return p.Value;
        }
        else
        {
          throw new Exception("Index out of range");
        }
      }

      set
      {
        // An existing point keeps its point type. Remove and Add each raise their own event, so an
        // unsuspended change notifies three times.
        if ((Curve != null) && Curve.ContainsKey(frequency))
        {
          if (Curve[frequency].Value != value)
          {
            var oldcurve = new AudiogramSpectrum(Curve.Points);
            var pointType = Curve[frequency].AudiogramPointType;
            Remove(frequency);
            Add(frequency, value, pointType);
            OnPointChanged(oldcurve, Curve);
          }
        }
        else
        {
          // A new frequency gets the default point type; Add and this call each raise an event.
          var oldcurve = (Curve == null) ? null : new AudiogramSpectrum(Curve.Points);
          Add(frequency, value);
          OnPointChanged(oldcurve, Curve);
        }
      }
    }

    public int Count => Curve?.Count ?? 0;

    public bool ContainsKey(int key)
    {
      return Curve?.ContainsKey(key) ?? false;
    }

    public IList<int> Keys => Curve?.Keys.ToList() ?? new List<int>();

    /// <summary>
    /// Returns -1 when Curve is null or the key is absent.
    /// </summary>
    public int IndexOfKey(int key)
    {
      return Curve?.Frequencies.ToList().IndexOf(key) ?? -1;
    }

    #endregion
  }
}
