/*
 * Shifts each product channel's firmware-channel thresholds by that channel's MPO boost offset, in
 * a direction set by whether MPO boost is enabled, and copies any remaining entries unchanged. The
 * nominal-to-adapted translator applies the opposite shift.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators
{
  public class MpoBoostAdaptedToNominalOclThresholdTranslator : MpoBoostThresholdTranslator
  {
    public MpoBoostAdaptedToNominalOclThresholdTranslator(Func<IReadOnlyList<double>> getMpoBoostOffsets, double mpoBoost, IReadOnlyList<IProductChannel> productChannels) : base(getMpoBoostOffsets, mpoBoost, productChannels) { }

    protected override IReadOnlyList<double> PerformTranslation(IReadOnlyList<double> value)
    {
      value.ThrowIfNull(nameof(value));

      var mpoBoostOffsets = GetMpoBoostOffsets();

      // A null enable adjustment, before one is set, counts as disabled.
      if (IsMpoBoostEnabled?.Position ?? false)
      {
        var translatedOffsets = new List<double>();
        for (var prChIndex = 0; prChIndex < ProductChannels.Count; prChIndex++)
        {
          var productChannel = ProductChannels[prChIndex];
          for (var fwChIndex = 0; fwChIndex < productChannel.FirmwareChannelIndexes.Count; fwChIndex++)
          {
            // Output is built in product-channel order, with each firmware index read from the
            // input. No count check guards the offset lookup, so every product channel needs an
            // offset entry. Example: value 100 with offset 3 gives 103.
            translatedOffsets.Add(value[productChannel.FirmwareChannelIndexes[fwChIndex]] + mpoBoostOffsets[prChIndex]);
          }
        }
        // Entries beyond those produced from product channels keep the input value at the same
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
            // Example: value 100, boost 10 and offset 3 give 100 − 7 = 93.
            translatedOffsets.Add(value[productChannel.FirmwareChannelIndexes[fwChIndex]] - (MpoBoost - mpoBoostOffsets[prChIndex]));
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
