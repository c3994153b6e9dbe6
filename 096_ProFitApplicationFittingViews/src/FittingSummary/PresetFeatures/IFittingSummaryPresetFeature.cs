/*
 * Contract for one preset feature in the fitting summary. It names its feature and header, gives a
 * header row, and builds its data rows from the right and left virtual hearing aids.
 */
# nullable enable

using System.Collections.Generic;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
    internal interface IFittingSummaryPresetFeature
    {
        FittingSummaryPresetFeature PresetFeature { get; }
        string Header { get; }
        PresetFeatureDataItem GetHeaderData();
        IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItems(
            IVirtualHearingAid rightVha,
            IVirtualHearingAid leftVha);
    }
}
