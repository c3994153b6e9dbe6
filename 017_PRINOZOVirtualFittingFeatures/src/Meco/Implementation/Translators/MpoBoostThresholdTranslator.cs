/*
 * Holds the boost amount, the product channels, the offset source and the optional enable
 * adjustment that both direction-specific translators share, and routes Translate to their
 * PerformTranslation.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Translators
{
  public abstract class MpoBoostThresholdTranslator : IMpoBoostThresholdTranslator, IValueTranslator<IReadOnlyList<double>, IReadOnlyList<double>>
  {
    protected readonly double MpoBoost;
    protected readonly IReadOnlyList<IProductChannel> ProductChannels;
    /// <summary>
    /// The constructor leaves this null until SetIsMpoBoostEnabledAdjustment is called, and the
    /// subclasses read null as disabled.
    /// </summary>
    protected IAdjustment<bool> IsMpoBoostEnabled;
    /// <summary>
    /// Invoked on every translation, so the offsets reflect their source at call time.
    /// </summary>
    protected readonly Func<IReadOnlyList<double>> GetMpoBoostOffsets;

    protected MpoBoostThresholdTranslator(Func<IReadOnlyList<double>> getMpoBoostOffsets, double mpoBoost, IReadOnlyList<IProductChannel> productChannels)
    {
      MpoBoost = mpoBoost;
      ProductChannels = productChannels.ThrowIfNull(nameof(productChannels));
      GetMpoBoostOffsets = getMpoBoostOffsets.ThrowIfNull(nameof(getMpoBoostOffsets));
    }

    public IReadOnlyList<double> Translate(IReadOnlyList<double> value)
    {
      return PerformTranslation(value);
    }

    protected abstract IReadOnlyList<double> PerformTranslation(IReadOnlyList<double> value);

    /// <summary>
    /// The accessors are empty, so handlers are discarded and the event never fires.
    /// </summary>
    public event EventHandler TranslationChanged
    {
      add { }
      remove { }
    }

    public void SetIsMpoBoostEnabledAdjustment(IAdjustment<bool> isMpoBoostEnabled)
    {
      IsMpoBoostEnabled = isMpoBoostEnabled.ThrowIfNull(nameof(isMpoBoostEnabled));
    }
  }
}
