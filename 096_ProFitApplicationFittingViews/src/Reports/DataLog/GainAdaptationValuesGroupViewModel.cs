/*
 * Holds one group of grid vectors together with an alternative text. Values starts as an empty
 * observable collection, so items can be added at once without a null check.
 */
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.Reports.DataLog
{
    public class GainAdaptationValuesGroupViewModel
    {
        public GainAdaptationValuesGroupViewModel()
        {
            Values = new ObservableCollection<ProFit.Application.FittingViews.Reports.FittingReport.Data.GridVector>();
        }
        public ObservableCollection<GridVector> Values { get; set; }

        public string AlternativeText { get; set; }
    }
}
