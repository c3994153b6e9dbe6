using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// A step of the swap fit that copies one part of the settings; the swap fit service runs them
    /// in the order their <see cref="ISortableByType.NeedsToRunAfter"/> gives.
    /// </summary>
    public interface ISwapFitSubService : ISortableByType
    {
    }
}
