/*
 * Keeps a left and right audiogram and exposes their air-conduction, uncomfortable-level and
 * bone-conduction spectra as editable FittingCurve wrappers, cached per side and curve type. When
 * a wrapper raises PointChanged, the matching handler writes its post-change curve back through
 * SetATLCurve, SetUCLCurve or SetBoneThresholdCurve and then forwards the wrapper's event tagged
 * with the curve type. Each Set method acts only when the side's audiogram exists and
 * CurvesAreDirty finds a difference. It then stores a new spectrum in the audiogram, raises its
 * own PointChanged with the old and new spectra, and rebuilds the cached wrapper from the stored
 * curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using Shared.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
  /// <summary>
  /// FittingAudiogram is a general-purpose audiogram model for RIC fittings. 
  /// It contains two Audiograms and methods to manipulate them. Either Audiogram
  /// can be left null, but at least one of them should be non-null.
  /// </summary>
  public class FittingAudiogram
  {
    /// <summary>
    /// Indexed by Side and assigned once in the constructor; either entry may be null.
    /// </summary>
    private Pair<IAudiogram> _audiograms;
    /// <summary>
    /// Cached wrappers per side. The Get methods fill them lazily, and the Set methods clear and
    /// then refill them; an entry stays null until first requested.
    /// </summary>
    private Pair<FittingCurve> _fittingBCLCurves = new Pair<FittingCurve>();
    private Pair<FittingCurve> _fittingATLCurves = new Pair<FittingCurve>();
    private Pair<FittingCurve> _fittingUCLCurves = new Pair<FittingCurve>();

    #region Constructors

    /// <summary>
    /// Either argument may be null; all six wrappers are created right away unless both are null.
    /// </summary>
    public FittingAudiogram(IAudiogram leftAudiogram, IAudiogram rightAudiogram)
    {
      _audiograms = new Pair<IAudiogram>(leftAudiogram, rightAudiogram);
      StartListeningForAudiogramChanges();
    }

    private void StartListeningForAudiogramChanges()
    {
      // With no audiogram on either side nothing is cached, but the Get methods still build
      // wrappers with a null curve on first call.
      if ((_audiograms?.Left == null) && (_audiograms.Right == null))
      {
        return;
      }

      // We hold on to the curves, so we don't inadvertently garbage collect them and lose the change listeners...
      GetATLCurve(Side.Right);
      GetATLCurve(Side.Left);
      GetUCLCurve(Side.Right);
      GetUCLCurve(Side.Left);
      GetBoneThresholdCurve(Side.Right);
      GetBoneThresholdCurve(Side.Left);
    }
    #endregion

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

    /// <summary>
    /// Used by the Set methods to report the whole replaced spectrum, converting Side to
    /// FittingSide for the event args.
    /// </summary>
    private void OnPointChanged(AudiogramSpectrum preChangeCurve, AudiogramSpectrum postChangeCurve, Side side, FittingAudiogramCurveType fittingAudiogramCurveType)
    {
      _PointChanged?.Invoke(this, new NGFittingAudiogramCurveChangedEventArgs(preChangeCurve, postChangeCurve, side.ToFittingSide(), fittingAudiogramCurveType));
    }

    /// <summary>
    /// Used by the wrapper handlers to re-wrap the curve's own event args so subscribers also learn
    /// which curve type changed.
    /// </summary>
    private void OnPointChanged(EventArgs e, FittingAudiogramCurveType fittingAudiogramCurveType)
    {
      _PointChanged?.Invoke(this, new NGFittingAudiogramCurveChangedEventArgs(e as NGSidedCurvePointChangedEventArgs, fittingAudiogramCurveType));
    }
    #endregion

    #region Properties and Methods

    public IAudiogram AudiogramForSide(Side side)
    {
      return _audiograms[side];
    }

    /// <summary>
    /// The first call per side builds a wrapper over the audiogram's air-conduction thresholds,
    /// with a null curve when that side has no audiogram, and subscribes the ATL handler. Later
    /// calls return the cached wrapper.
    /// </summary>
    public FittingCurve GetATLCurve(Side side)
    {
      FittingCurve c = _fittingATLCurves[side];

      if (c == null)
      {
        // Creating the FittingCurve will create a copy of the points from the audiogram.
        c = new FittingCurve(_audiograms[side]?.AirConductionThresholds, side);
        c.PointChanged += fittingATLCurve_PointChanged;
        _fittingATLCurves[side] = c;
      }

      return c;
    }

    public FittingCurve GetUCLCurve(Side side)
    {
      FittingCurve c1 = _fittingUCLCurves[side];

      if (c1 == null)
      {
        c1 = new FittingCurve(_audiograms[side]?.UncomfortableLevel, side);
        c1.PointChanged += fittingUCLCurve_PointChanged;
        _fittingUCLCurves[side] = c1;
      }

      return c1;
    }

    public FittingCurve GetBoneThresholdCurve(Side side)
    {
      FittingCurve c = _fittingBCLCurves[side];

      if (c == null)
      {
        c = new FittingCurve(_audiograms[side]?.BoneConductionThresholds, side);
        c.PointChanged += fittingBCLCurve_PointChanged;
        _fittingBCLCurves[side] = c;
      }

      return c;
    }

    /// <summary>
    /// A dirty edit reaches subscribers twice: once from SetUCLCurve, then again from the forwarded
    /// wrapper event below.
    /// </summary>
    private void fittingUCLCurve_PointChanged(object sender, EventArgs e)
    {
      var eventArgs = e as NGSidedCurvePointChangedEventArgs;
      if (eventArgs != null)
      {
        SetUCLCurve(eventArgs.Side.ToSide(), eventArgs.PostChangeCurve);
      }

      OnPointChanged(e, FittingAudiogramCurveType.UCL);
    }

    private void fittingATLCurve_PointChanged(object sender, EventArgs e)
    {
      var eventArgs = e as NGSidedCurvePointChangedEventArgs;
      if (eventArgs != null)
      {
        SetATLCurve(eventArgs.Side.ToSide(), eventArgs.PostChangeCurve);
      }

      OnPointChanged(e, FittingAudiogramCurveType.ACL);
    }

    private void fittingBCLCurve_PointChanged(object sender, EventArgs e)
    {
      var eventArgs = e as NGSidedCurvePointChangedEventArgs;
      if (eventArgs != null)
      {
        SetBoneThresholdCurve(eventArgs.Side.ToSide(), eventArgs.PostChangeCurve);
      }

      OnPointChanged(e, FittingAudiogramCurveType.BCL);
    }

    /// <summary>
    /// Reaches the setter through a cast, so a present audiogram must be the concrete Audiogram
    /// class. Null clears the curve, and a curve that CurvesAreDirty finds equal changes nothing
    /// and raises no event.
    /// </summary>
    public void SetATLCurve(Side side, AudiogramSpectrum ATLCurve)
    {
      if ((_audiograms[side] != null) && (CurvesAreDirty(_audiograms[side].AirConductionThresholds, ATLCurve)))
      {
        // Stores a new AudiogramSpectrum built from the argument's points rather than the argument
        // object itself.
        var postChangeCurve = (ATLCurve != null) 
          ? new AudiogramSpectrum(ATLCurve.Points) 
          : null;
        
        var preChangeCurve = _audiograms[side].AirConductionThresholds;

        // Clearing the cache before the write and calling GetATLCurve afterwards means later
        // callers get a wrapper over the new spectrum; an old wrapper keeps its previous curve.
        _fittingATLCurves[side] = null;
        ((Audiogram)_audiograms[side]).AirConductionThresholds = postChangeCurve;
        OnPointChanged(preChangeCurve, postChangeCurve, side, FittingAudiogramCurveType.ACL);

        GetATLCurve(side); // Re-Set the Event Handlers (since we null'd them above)
      }
    }

    public void SetUCLCurve(Side side, AudiogramSpectrum UCLCurve)
    {
      if ((_audiograms[side] != null) && (CurvesAreDirty(_audiograms[side].UncomfortableLevel, UCLCurve)))
      {
        var postChangeCurve = (UCLCurve != null) 
          ? new AudiogramSpectrum(UCLCurve.Points) 
          : null;

        var preChangeCurve = _audiograms[side].UncomfortableLevel;
        
        _fittingUCLCurves[side] = null;
        ((Audiogram)_audiograms[side]).UncomfortableLevel = postChangeCurve;
        OnPointChanged(preChangeCurve, postChangeCurve, side, FittingAudiogramCurveType.UCL);

        GetUCLCurve(side); // Re-Set the Event Handlers (since we null'd them above)
      }
    }

    public void SetBoneThresholdCurve(Side side, AudiogramSpectrum BCLCurve)
    {
      if ((_audiograms[side] != null) && (CurvesAreDirty(_audiograms[side].BoneConductionThresholds, BCLCurve)))
      {
        var postChangeCurve = (BCLCurve != null)
          ? new AudiogramSpectrum(BCLCurve.Points) 
          : null;

        var preChangeCurve = _audiograms[side].BoneConductionThresholds;
        
        _fittingBCLCurves[side] = null;
        ((Audiogram)_audiograms[side]).BoneConductionThresholds = postChangeCurve;
        OnPointChanged(preChangeCurve, postChangeCurve, side, FittingAudiogramCurveType.BCL);

        GetBoneThresholdCurve(side); // Re-Set the Event Handlers (since we null'd them above)
      }
    }

    /// <summary>
    /// A null and a non-null spectrum differ in count, so they count as changed. Otherwise every
    /// key of c1 must exist in c2 with an equal value. Example: {500:20, 1000:30} against {500:20,
    /// 1000:35} has equal counts but differs at 1000, so the result is true.
    /// </summary>
    private bool CurvesAreDirty(Spectrum c1, Spectrum c2)
    {
      if (c1?.Count != c2?.Count)
      {
        return true;
      }

      foreach (var key in c1.Keys)
      {
        if ((c1.ContainsKey(key)) && (c2.ContainsKey(key)))
        {
          if (c1[key] == c2[key])
          {
            continue;
          }
          else
          {
            return true;
          }
        }

        // Reached only when c2 lacks the key, since c1 always contains its own keys.
        return true;
      }

      return false;
    }

    /// <summary>
    /// Both null means unchanged and exactly one null means changed. Otherwise the counts must
    /// match, and each point must match by key in both value and point type, so a change of point
    /// type alone is dirty.
    /// </summary>
    private bool CurvesAreDirty(AudiogramSpectrum c1, AudiogramSpectrum c2)
    {
      if ((c1 == null) && (c2 == null))
      {
        return false;
      }
      if ((c1 == null) || (c2 == null))
      {
        return true;
      }

      if (c1.Count != c2.Count)
      {
        return true;
      }

      foreach (var key in c1.Keys)
      {
        if ((c1.ContainsKey(key)) && (c2.ContainsKey(key)))
        {
          if ((c1[key].Value == c2[key].Value) &&
              (c1[key].AudiogramPointType == c2[key].AudiogramPointType))
          {
            continue;
          }
          else
          {
            return true;
          }
        }

        return true;
      }

      return false;
    }

    #endregion

    /// <summary>
    /// True when at least one side's audiogram is non-null.
    /// </summary>
    public bool HasAudiogram => _audiograms?.Any(x => x != null) ?? false;
  }
}
