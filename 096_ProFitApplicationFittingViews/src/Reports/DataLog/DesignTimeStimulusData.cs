/*
 * Holds fixed progress-bar settings for design-time previews; the main-page sample model creates
 * two of these with values set through initializers.
 */
using System.Collections.Generic;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Framework.Components;

// ReSharper disable once CheckNamespace
namespace ProFit.Application.FittingViews.Reports.DataLog
{
    internal class DesignTimeStimulusData : IProgressBarViewModel
    {
        public int AverageStep { get; set; }
        /// <summary>
        /// SelectionRange is always 16, whatever SelectionRangeMinimum and SelectionRangeMaximum
        /// are set to.
        /// </summary>
        public int SelectionRange => 16;
        public int SelectionRangeMaximum { get; set; }
        public int SelectionRangeMinimum { get; set; }
        public FittingSide Side { get; set; }
        public int MaximumSetting { get; set; }
        public int MinimumSetting { get; set; }
        public int ProgrammedSetting { get; set; }
        public IEnumerable<int> Steps { get; set; }
        public string FormattedSelectionRange { get; set; }
        /// <summary>
        /// ToolTip is always an empty string.
        /// </summary>
        public string ToolTip => string.Empty;
    }
}
