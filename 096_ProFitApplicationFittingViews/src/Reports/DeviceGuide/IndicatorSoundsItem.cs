/*
 * Holds one row of the indicator-sounds table: an optional position label, template names to draw,
 * description text with an optional style override, and one enabled flag each for volume, tinnitus
 * and balance.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// View support class that holds information about each possible indicator sound.
    /// </summary>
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
