/*
 * Exposes a view of the last six captures and whether any captures exist.
 */
using System.ComponentModel;

namespace ProFit.Application.FittingViews.RealTime
{
    public interface IReportCapturesViewModel
    {
        ICollectionView LastSixItemsView { get; }
        bool HasCaptures { get; }
    }
}
