using System.Collections.Generic;
using PRINOZO.Fitting.Services.RealTime;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Gives the estimated input level of one band of a real-time frame, the band named by the parameter (its index, or the
    /// real-time channel itself), as <see cref="RealTimeDataToOutputConverter"/> gives its device band level.
    /// </summary>
    public class RealTimeDataToInputConverter : RealTimeDataToOutputConverter
    {
        protected override IReadOnlyList<double> GetLevels(IRealTimeDataAcousticView view) => view.EstimatedInputLevel;
    }
}
