/*
 * Holds one channel's frequency band as a selectable item. Index and the Min, Center and Max
 * bounds are fixed in the constructor, the owning group sets the parent reference, and modeling
 * data is assigned through SetProperty.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public class FrequencyRange : SelectableBase
    {
        private IEnumerable<ModelingData> _modeling;

        public FrequencyRange(int index, int min, int center, int max)
        {
            Index = index;
            Min = min;
            Center = center;
            Max = max;
        }

        internal FrequencyRangeGroup ParentFrequencyRangeGroup { get; set; }

        public int Min { get; }

        public int Center { get; }

        public int Max { get; }

        public int Index { get; }

        public IEnumerable<ModelingData> Modeling
        {
            get => _modeling;
            set => SetProperty(ref _modeling, value);
        }
    }
}
