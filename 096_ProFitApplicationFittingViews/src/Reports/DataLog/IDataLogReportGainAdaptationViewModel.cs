/*
 * Gives a data log report section its header and its groups of gain adaptation values.
 */
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.Reports.DataLog;

internal interface IDataLogReportGainAdaptationViewModel
{
    string Header { get; }

    ObservableCollection<GainAdaptationValuesGroupViewModel> GainAdaptationLevels { get; }
}
