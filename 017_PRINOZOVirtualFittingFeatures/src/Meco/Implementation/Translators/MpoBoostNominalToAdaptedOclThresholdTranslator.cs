/*
 * Applies the opposite shift to the adapted-to-nominal translator. With MPO boost enabled it
 * subtracts each product channel's offset from that channel's firmware-channel thresholds;
 * otherwise it adds the boost minus that offset. Remaining entries are copied unchanged.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators
{
  public class MpoBoostNominalToAdaptedOclThresholdTranslator : MpoBoostThresholdTranslator
  {
    public MpoBoostNominalToAdaptedOclThresholdTranslator(Func<IReadOnlyList<double>> getMpoBoostOffsets, double mpoBoost, IReadOnlyList<IProductChannel> productChannels) : base(getMpoBoostOffsets, mpoBoost, productChannels) { }

    protected override IReadOnlyList<double> PerformTranslation(IReadOnlyList<double> value)
    {
      value.ThrowIfNull(nameof(value));

      var mpoBoostOffsets = GetMpoBoostOffsets();

      // Treated as disabled until an enable adjustment is set.
      if (IsMpoBoostEnabled?.Position ?? false)
      {
        var translatedOffsets = new List<double>();
        for (var prChIndex = 0; prChIndex < ProductChannels.Count; prChIndex++)
        {
          var productChannel = ProductChannels[prChIndex];
          for (var fwChIndex = 0; fwChIndex < productChannel.FirmwareChannelIndexes.Count; fwChIndex++)
          {
            var firmwareIndex = productChannel.FirmwareChannelIndexes[fwChIndex];
            // Product channels without an offset entry pass through unchanged, so a shorter offset
            // list is accepted here. Example: 103 with offset 3 gives 100.
            translatedOffsets.Add(prChIndex < mpoBoostOffsets.Count ? (value[firmwareIndex] - mpoBoostOffsets[prChIndex]) : value[firmwareIndex]);
          }
        }
        // Output follows product-channel order, and later entries copy the input at the same
        // index.
        for (var chIndex = translatedOffsets.Count; chIndex < value.Count; chIndex++)
        {
          translatedOffsets.Add(value[chIndex]);
        }

        return translatedOffsets.ToArray();
      }
      else
      {
        var translatedOffsets = new List<double>();
        for (var prChIndex = 0; prChIndex < ProductChannels.Count; prChIndex++)
        {
          var productChannel = ProductChannels[prChIndex];
          for (var fwChIndex = 0; fwChIndex < productChannel.FirmwareChannelIndexes.Count; fwChIndex++)
          {
            var firmwareIndex = productChannel.FirmwareChannelIndexes[fwChIndex];
            // Example: value 93, boost 10 and offset 3 give 93 + 7 = 100, which the other
            // translator turns back into 93.
            translatedOffsets.Add(prChIndex < mpoBoostOffsets.Count ? (value[firmwareIndex] + (MpoBoost - mpoBoostOffsets[prChIndex])) : value[firmwareIndex]);
          }
        }
        for (var chIndex = translatedOffsets.Count; chIndex < value.Count; chIndex++)
        {
          translatedOffsets.Add(value[chIndex]);
        }

        return translatedOffsets.ToArray();
      }
    }
  }
}
