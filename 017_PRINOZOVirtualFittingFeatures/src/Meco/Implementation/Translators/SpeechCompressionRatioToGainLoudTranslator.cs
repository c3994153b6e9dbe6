/*
 * Converts per-channel speech compression ratios into gains at the second knee point, the opposite
 * direction to the gain-to-ratio translator. Each channel uses the compression threshold as the
 * first knee point, the moderate gain as the gain there, and the injected loud threshold as the
 * second knee point.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators
{
  public class SpeechCompressionRatioToGainLoudTranslator : IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>>
  {
    private readonly IAdjustmentCollection<int, double> _gainModerate;
    private readonly IParameterValueProviderCollection<IAcousticValuePair<double>> _compressionThreshold;
    private readonly Func<int, double> _loudThresholdFunc;

    public SpeechCompressionRatioToGainLoudTranslator(IAdjustmentCollection<int, double> gainModerate, IParameterValueProviderCollection<IAcousticValuePair<double>> compressionThreshold, Func<int, double> loudThresholdFunc)
    {
      _gainModerate = gainModerate.ThrowIfNull("gainModerate");
      _compressionThreshold = compressionThreshold.ThrowIfNull("compressionThreshold");
      _loudThresholdFunc = loudThresholdFunc.ThrowIfNull("loudThresholdFunc");
    }

    public IReadOnlyList<double> Translate(IReadOnlyList<double> value)
    {
      value.ThrowIfNull("value");
      IReadOnlyList<double> compressionThreshold = _compressionThreshold.ParameterValue.SelectToReadOnlyList(avp => avp.AcousticValue);
      // The input, the thresholds and the moderate gain must share one channel count. A mismatch
      // in the input is an argument error, and a mismatch in the moderate gain is an invalid
      // state.
      if (value.Count != compressionThreshold.Count)
      {
        throw new ArgumentException("Must have the same number of elements as the compression threshold parameter", "value");
      }
      else if (_gainModerate.ParameterValues.Count != compressionThreshold.Count)
      {
        throw new InvalidOperationException("Moderate gain must have the same number of parameter elements as the compression threshold parameter");
      }
      List<double> gainAtKneePoint2 = new List<double>(value.Count);

      for (int channelIndex = 0; channelIndex < value.Count; channelIndex++)
      {
        var kneepoint1 = compressionThreshold[channelIndex];                
        var gainAtKneepoint1 = _gainModerate.ParameterValues[channelIndex];
        var speechCompressionRatio = value[channelIndex];
        
        // The slope 1/ratio − 1 is capped at 0, so a ratio below 1 gives a flat line that returns
        // the first knee gain. Example: ratio 2, thresholds 50 and 80 and gain 20 give −0.5 × 30 +
        // 20 = 5, while ratio 0.5 gives 20. A ratio of 0 makes 1/0 infinite, which is also capped
        // to 0.
        var gainAtKneepoint2 = (Math.Min(1 / speechCompressionRatio - 1, 0)) * (_loudThresholdFunc(channelIndex) - kneepoint1) + gainAtKneepoint1;
        gainAtKneePoint2.Add(gainAtKneepoint2);
      }
      return gainAtKneePoint2;
    }

    /// <summary>
    /// The accessors are empty, so handlers are dropped and the event never fires.
    /// </summary>
    public event EventHandler TranslationChanged
    {
      add { }
      remove { }
    }
  }
}
