using System;

namespace PRINOZO.VirtualFitting.Features.Framework.SwapFitMobilePresetChangesSuppression
{
    /// <summary>
    /// While a transaction it begins is open, mobile preset changes of a swap fit are suppressed.
    /// </summary>
    public interface ISwapFitMobilePresetChangesSuppressor
    {
        bool AreSwapFitMobilePresetChangesSuppressed { get; }

        IDisposable BeginSuppressSwapFitMobilePresetChangesTransaction();
    }
}
