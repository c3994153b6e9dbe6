/*
 * Selectable item that stands for all frequency ranges, plus an IsAvailable flag that starts true
 * and notifies.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public class AllFrequencyRangesViewModel : SelectableBase
    {
        bool _isAvailable = true;

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set { SetProperty(ref _isAvailable, value); }
        }
    }
}
