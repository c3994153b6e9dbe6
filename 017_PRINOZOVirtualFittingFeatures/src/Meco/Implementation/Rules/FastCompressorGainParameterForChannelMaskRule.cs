using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
  /// <summary>
  /// Controls the fast compressor threshold and compression ratio through the use of gain at thresholds
  /// </summary>
  public class FastCompressorGainParameterForChannelMaskRule
  {
    private readonly IAdjustment<int> _fastCompressorGainAdjustment;
    private readonly FindBestPositionFunction<int> _findBestPositionFunction;
    /// <summary>
    /// Reduces full firmware channel lists to the masked channels for this rule.
    /// </summary>
    private readonly Func<IReadOnlyList<double>, IEnumerable<double>> _maskChannelValuesFunc;
    private readonly IParameterValueProvider<IReadOnlyList<double>> _fastCompressorGainAtThresholdKneePoint1ParameterValueProvider;
    private readonly IParameterValueProvider<IReadOnlyList<double>> _fastCompressorGainAtThresholdKneePoint2ParameterValueProvider;
    /// <summary>
    /// These are the indexes of the kneepoint 1 and kneepoint 2 gains within each position item's
    /// parameter values.
    /// </summary>
    private readonly int _gtk1ParameterIndex;
    private readonly int _gtk2ParameterIndex;
    /// <summary>
    /// This guards against re-entry when setting a parameter or position triggers the opposite
    /// refresh.
    /// </summary>
    private bool _isUpdateInProgress;

    public FastCompressorGainParameterForChannelMaskRule(IAdjustment<int> fastCompressorGainAdjustment, FindBestPositionFunction<int> findBestPositionFunction, Func<IReadOnlyList<double>, IEnumerable<double>> maskChannelValuesFunc, IParameterValueProvider<IReadOnlyList<double>> fastCompressorGainAtThresholdKneePoint1ParameterValueProvider, IParameterValueProvider<IReadOnlyList<double>> fastCompressorGainAtThresholdKneePoint2ParameterValueProvider, int gtk1ParameterIndex, int gtk2ParameterIndex)
    {
      _fastCompressorGainAdjustment = fastCompressorGainAdjustment.ThrowIfNull(nameof(fastCompressorGainAdjustment));
      _maskChannelValuesFunc = maskChannelValuesFunc.ThrowIfNull(nameof(maskChannelValuesFunc));                        
      _fastCompressorGainAtThresholdKneePoint1ParameterValueProvider = fastCompressorGainAtThresholdKneePoint1ParameterValueProvider.ThrowIfNull(nameof(fastCompressorGainAtThresholdKneePoint1ParameterValueProvider));
      _fastCompressorGainAtThresholdKneePoint2ParameterValueProvider = fastCompressorGainAtThresholdKneePoint2ParameterValueProvider.ThrowIfNull(nameof(fastCompressorGainAtThresholdKneePoint2ParameterValueProvider));
      _findBestPositionFunction = findBestPositionFunction.ThrowIfNull(nameof(findBestPositionFunction));
      _gtk1ParameterIndex = gtk1ParameterIndex;
      _gtk2ParameterIndex = gtk2ParameterIndex;
    }

    /// <summary>
    /// Asks the position provider for the firmware values determined by the adjustment's currently selected position, 
    /// and applies the contained channel mask.
    /// </summary>
    public IReadOnlyList<double> GetMaskedFastCompressorGainAtThresholdKneePoint1()
    {
      // The parameter value at the index must be a list whose items are boxed doubles, or the cast
      // throws.
      var gainAtKneepoint1Values = ((IList<object>)_fastCompressorGainAdjustment.PositionMap[_fastCompressorGainAdjustment.Position].ParameterValues[_gtk1ParameterIndex]).Cast<double>().ToArray();
      return _maskChannelValuesFunc(gainAtKneepoint1Values).ToArray();
    }

    private IReadOnlyList<double> GetMaskedFastCompressorGainAtThresholdKneePoint2()
    {
      var gainAtKneepoint2Values = ((IList<object>)_fastCompressorGainAdjustment.PositionMap[_fastCompressorGainAdjustment.Position].ParameterValues[_gtk2ParameterIndex]).Cast<double>().ToArray();
      return _maskChannelValuesFunc(gainAtKneepoint2Values).ToArray();
    }

    /// <summary>
    /// Gets masked firmware values and inserts them into the fast compressor gain kneepoint 1 and 2 parameters.
    /// </summary>
    public void RefreshParameterForAdjustment()
    {
      // Re-entrant calls during an update are dropped, not queued.
      if (_isUpdateInProgress)
        return;
      
      try
      {
        this._isUpdateInProgress = true;
        this._fastCompressorGainAtThresholdKneePoint1ParameterValueProvider.ParameterValue = GetMaskedFastCompressorGainAtThresholdKneePoint1();
        this._fastCompressorGainAtThresholdKneePoint2ParameterValueProvider.ParameterValue = GetMaskedFastCompressorGainAtThresholdKneePoint2();
      }
      finally
      {
        this._isUpdateInProgress = false;
      }
    }

    /// <summary>
    /// Determines the best position for the adjustment, based on the values in the fast compressor gain kneepoint 1 and 2 parameters
    /// </summary>
    public void RefreshAdjustmentForParameter()
    {
      // This refresh sets the flag while it runs, so it blocks a nested parameter refresh. It
      // clears the flag afterward.
      if (_isUpdateInProgress)
        return;
      try
      {
        _isUpdateInProgress = true;
        // Only the two gain slots are filled. Other parameter slots stay null for the
        // best-position search.
        var values = new object[_fastCompressorGainAdjustment.PositionMap.ParameterIdentifiers.Count];
        values[_gtk1ParameterIndex] = _fastCompressorGainAtThresholdKneePoint1ParameterValueProvider.ParameterValue;
        values[_gtk2ParameterIndex] = _fastCompressorGainAtThresholdKneePoint2ParameterValueProvider.ParameterValue;
        _fastCompressorGainAdjustment.Position = _findBestPositionFunction.FindBestPosition(_fastCompressorGainAdjustment.PositionMap, values);
      }
      finally
      {
        _isUpdateInProgress = false;
      }
    }
  }
}
