/*
 * Converts per-channel gains at the second knee point into speech compression ratios. For each
 * channel it takes the compression threshold as the first knee point, the moderate gain as the
 * gain there, and the loud threshold from the injected function as the second knee point. It
 * passes these four numbers to the shared ratio calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators
{
  public class GainLoudToSpeechCompressionRatioTranslator : IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>>
  {
    private readonly IAdjustmentCollection<int, double> _gainModerate;
    private readonly IParameterValueProviderCollection<IAcousticValuePair<double>> _compressionThreshold;
    private readonly Func<int, double> _loudThresholdFunc;

    public GainLoudToSpeechCompressionRatioTranslator(IAdjustmentCollection<int, double> gainModerate, IParameterValueProviderCollection<IAcousticValuePair<double>> compressionThreshold, Func<int, double> loudThresholdFunc)
    {
      _gainModerate = gainModerate.ThrowIfNull("gainModerate");
      _compressionThreshold = compressionThreshold.ThrowIfNull("compressionThreshold");
      _loudThresholdFunc = loudThresholdFunc.ThrowIfNull("loudThresholdFunc");
    }

    public IReadOnlyList<double> Translate(IReadOnlyList<double> value)
    {
      value.ThrowIfNull("value");
      // Only the acoustic half of each threshold pair is used, and its count sets the channel
      // count that both the input and the moderate gain must match.
      IReadOnlyList<double> compressionThreshold = _compressionThreshold.ParameterValue.SelectToReadOnlyList(avp => avp.AcousticValue);
      if (value.Count != compressionThreshold.Count)
      {
        throw new ArgumentException("Must have the same number of elements as the compression threshold parameter", "value");
      }
      else if (_gainModerate.ParameterValues.Count != compressionThreshold.Count)
      {
        throw new InvalidOperationException("Moderate gain must have the same number of parameter elements as the compression threshold parameter");
      }
      List<double> speechCompressionRatios = new List<double>(value.Count);

      for (int i = 0; i < value.Count; i++)
      {
        double gainAtKneePoint2 = value[i];
        double kneepoint1 = compressionThreshold[i];
        double gainAtKneePoint1 = _gainModerate.ParameterValues[i];
        // The loud threshold function is called once per channel, with the channel index.
        var calculatedSpeechCompressionRatio = CalculateCompressionRatio(kneepoint1, gainAtKneePoint1, _loudThresholdFunc(i), gainAtKneePoint2);
        if (double.IsInfinity(calculatedSpeechCompressionRatio))
        {
          // One infinite ratio fails the whole call, so no partial list is returned.
          throw new ArgumentException("The speech compression slope results in a speech compression ratio of infinity.", "value");
        }
        speechCompressionRatios.Add(calculatedSpeechCompressionRatio);
      }
      return speechCompressionRatios;
    }

    /// <summary>
    /// The accessors are empty, so subscribers are dropped and the event is never raised.
    /// </summary>
    public event EventHandler TranslationChanged
    {
      add { }
      remove { }
    }

    public static double CalculateCompressionRatio(double threshold1, double gainAtThreshold1, double threshold2, double gainAtThreshold2)
    {
      var calculateCompressionRatio = threshold1.CalculateCompressionRatio(gainAtThreshold1, threshold2, gainAtThreshold2);
      // A ratio less than 0.01 below 1 snaps to exactly 1, so 0.995 becomes 1, while 0.98 and
      // anything at or above 1 pass unchanged.
      if (calculateCompressionRatio < 1d && 1d - calculateCompressionRatio < 0.01)
      {
        calculateCompressionRatio = 1d;
      }
      return calculateCompressionRatio;
    }
  }
}
