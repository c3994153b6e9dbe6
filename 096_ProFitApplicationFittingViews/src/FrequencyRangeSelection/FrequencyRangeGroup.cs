/*
 * Names a set of frequency ranges and keeps its own copy of them, pointing each range's
 * ParentFrequencyRangeGroup at itself so a range can reach its group. The tooltip fills a
 * translated format with the lowest Min and highest Max of the members and is empty for an empty
 * group. GetFrequencyRanges returns a new list on each call, so callers can't change the stored
 * set.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public class FrequencyRangeGroup : SelectableBase
    {
        private readonly IEnumerable<FrequencyRange> _FrequencyRanges;

        public FrequencyRangeGroup(string name, IEnumerable<FrequencyRange> frequencyRanges)
        {
            Name = name;
            _FrequencyRanges = new List<FrequencyRange>(frequencyRanges);
            foreach (FrequencyRange range in _FrequencyRanges)
            {
                range.ParentFrequencyRangeGroup = this;
            }
        }

        public string Name { get; }

        public string SelectionToolTip
        {
            get
            {
                if (FrequencyRangeCount > 0)
                {
                    // For example, members 250–500 and 500–1000 give 250 and 1000.
                    return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.Toolitp_Group_FrequencyRange_SelectionToolTip), GetFrequencyRanges().Min(range => range.Min), GetFrequencyRanges().Max(range => range.Max));
                }

                return string.Empty;
            }
        }

        public int FrequencyRangeCount => _FrequencyRanges.Count();

        internal IEnumerable<FrequencyRange> GetFrequencyRanges()
        {
            return new List<FrequencyRange>(_FrequencyRanges);
        }
    }
}
