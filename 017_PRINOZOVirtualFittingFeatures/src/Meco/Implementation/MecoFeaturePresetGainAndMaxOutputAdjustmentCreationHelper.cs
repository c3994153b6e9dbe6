/*
 * Gathers helpers for preset gain and maximum output adjustments. Two lookups read saturation
 * spectra from the model input collection, and the OCL-plus spectrum falls back to the plain one.
 * A third lookup combines both spectra with per-channel limits into modeled peak values for
 * selected DSP channels. Two factories build MPO boost threshold translators for opposite
 * directions, and two instance methods choose between plain and inverted gain-based translators
 * using the flag fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
  public class MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper : IMecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper
  {
    /// <summary>
    /// Set once in the constructor; together with the per-call maximum output flag it selects the
    /// inverted translators.
    /// </summary>
    private readonly bool _isPiccolo;

    public MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper(bool isPiccolo)
    {
      _isPiccolo = isPiccolo;
    }

    public static Spectrum GetSystemSaturationOCLPlus(IModelInputCollection modelInputCollection, Spectrum systemSaturation)
    {
      var inputData = modelInputCollection.FirstOrDefault(r => r is IModelInputOclPlusSystemSaturation) as IModelInputOclPlusSystemSaturation;
      // Falls back to the passed spectrum when no OCL-plus input exists and when that input's
      // spectrum is null.
      return inputData?.SystemSaturationOclPlus ?? systemSaturation;
    }

    public static Spectrum GetSystemSaturation(IModelInputCollection modelInputCollection)
    {
      // First throws when the collection holds no receiver data input, so callers must supply one.
      var receiverData = modelInputCollection.First(r => r is IModelInputReceiverData) as IModelInputReceiverData;
      if (receiverData == null)
      {
        throw new InvalidOperationException("No model input receiver data found");
      }
      return receiverData.SystemSaturation;
    }

    public static IReadOnlyList<double> GetMpoBoostPeakModeledValuesForDspChannels(IReadOnlyList<double> maximumMaxOutputValues, double oclPlusOffset, Spectrum systemSaturation, Spectrum systemSaturationOCLPlus, IReadOnlyList<double> mpoBoostCurrentLimits, IReadOnlyList<int> dspChannelIndexes, IReadOnlyList<IChannel> dspChannels)
    {
      var mpoBoostPeakInputForDspChannels = new List<double>(dspChannelIndexes.Count);
      foreach (int dspIndex in dspChannelIndexes)
      {
        int frequency = dspChannels[dspIndex].DisplayCenterFrequency;
        // Per-frequency headroom: the OCL-plus saturation level minus the plain saturation level
        // at the channel's display centre frequency.
        double oclOffsetForFrequency = systemSaturationOCLPlus.InterpolateForFrequency(frequency).Level - systemSaturation.InterpolateForFrequency(frequency).Level;
        // Removes the overall offset and adds back at most that much, so the value never exceeds
        // the channel's maximum output, and then caps it by the current limit. For example,
        // maximum 110, offset 5, headroom 3 and limit 120 give min(120, 108) = 108, while headroom
        // 8 gives 110. Every list is indexed by the DSP channel index, and results follow the
        // order of dspChannelIndexes.
        mpoBoostPeakInputForDspChannels.Add(Math.Min(mpoBoostCurrentLimits[dspIndex], maximumMaxOutputValues[dspIndex] - oclPlusOffset + Math.Min(oclPlusOffset, oclOffsetForFrequency)));
      }
      return mpoBoostPeakInputForDspChannels;
    }

    public static IMpoBoostThresholdTranslator GetMpoBoostAdaptedToNominalOclThresholdTranslator(Func<IReadOnlyList<double>> getMpoBoostOffsets, double mpoBoost, IReadOnlyList<IProductChannel> productChannels)
    {
      return new MpoBoostAdaptedToNominalOclThresholdTranslator(getMpoBoostOffsets, mpoBoost, productChannels);
    }

    public static IMpoBoostThresholdTranslator GetMpoBoostNominalToAdaptedOclThresholdTranslator(Func<IReadOnlyList<double>> getMpoBoostOffsets, double mpoBoost, IReadOnlyList<IProductChannel> productChannels)
    {
      return new MpoBoostNominalToAdaptedOclThresholdTranslator(getMpoBoostOffsets, mpoBoost, productChannels);
    }

    public IGainBasedValueTranslator<double> GetGainBasedValueToParameterTranslator(IReadOnlyList<double> absoluteMaximumValues, double normalizedMaximumValue, bool isMaxOutputAdjustment)
    {
      // Only the Piccolo flag combined with a maximum output adjustment gets the inverted
      // translator; every other case gets the plain one, and the method below mirrors this choice.
      return _isPiccolo && isMaxOutputAdjustment ? (IGainBasedValueTranslator<double>)new GainBasedInvertedNormalizedValueToParameterValueTranslatorForDouble(absoluteMaximumValues, normalizedMaximumValue) : new GainBasedNormalizedValueToParameterValueTranslatorForDouble(absoluteMaximumValues, normalizedMaximumValue);
    }

    public IGainBasedValueTranslator<double> GetGainBasedParameterToValueTranslator(IReadOnlyList<double> absoluteMaximumValues, double normalizedMaximumValue, bool isMaxOutputAdjustment)
    {
      return _isPiccolo && isMaxOutputAdjustment ? (IGainBasedValueTranslator<double>)new GainBasedInvertedParameterValueToNormalizedValueTranslatorForDouble(absoluteMaximumValues, normalizedMaximumValue) : new GainBasedParameterValueToNormalizedValueTranslatorForDouble(absoluteMaximumValues, normalizedMaximumValue);
    }
  }
}
