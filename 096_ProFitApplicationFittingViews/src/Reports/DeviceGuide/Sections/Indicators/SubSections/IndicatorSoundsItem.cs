/*
 * One row of an indicator-sounds table: a position label, the indicator template names,
 * description text with an optional template override, and separate enabled flags for the volume,
 * tinnitus and balance columns.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections
{
    public class IndicatorSoundsItem
    {
        public string PositionDescription { get; set; }
        public IEnumerable<string> IndicatorTemplateNames { get; set; }
        public string IndicatorDescription { get; set; }
        public string IndicatorDescriptionTemplateNameOverride { get; set; }

        public bool IsIndicatorEnabledForVolume { get; set; }
        public bool IsIndicatorEnabledForTinnitus { get; set; }
        public bool IsIndicatorEnabledForBalance { get; set; }
    }
}
