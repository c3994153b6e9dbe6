using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar
{
    /// <summary>
    /// An interface providing target curves to use in auto real ear.
    /// </summary>
    public interface ITargetCurveProvider
    {
        /// <summary>
        /// Target curves per input level category, each a sorted list keyed by frequency.
        /// </summary>
        Dictionary<InputLevelCategory, SortedList<int, double>> TargetCurvesForDisplay { get; }
    }
}
