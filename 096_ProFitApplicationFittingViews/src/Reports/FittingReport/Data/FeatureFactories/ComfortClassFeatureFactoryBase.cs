/*
 * Shared helper for factories that turn a comfort-class view model into report values. Each
 * adjustment of the class becomes one StringValue holding that adjustment's cell text for the
 * given fitting side, in the same order as the adjustments.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Framework.Components;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public abstract class ComfortClassFeatureFactoryBase : FittingReportFeatureFactory
    {
        #region Protected methods
        /// <summary>
        /// Gives one entry per adjustment, so value positions follow adjustment order, and an empty
        /// list when the class has no adjustments.
        /// </summary>
        protected static List<StringValue> GetSubFeatureValuesForComfortClass(ComfortClassViewModel comfortClass, FittingSide side)
        {
            return comfortClass.ComfortClassAdjustments
                .Select(adj => GetStringValueForComfortClassAdjustment(adj, side))
                .ToList();
        }
        #endregion

        #region Private Methods
        private static StringValue GetStringValueForComfortClassAdjustment(ComfortClassAdjustmentViewModel adjustmentViewModel, FittingSide side)
        {
            return new StringValue {Value = adjustmentViewModel.CellViewModel.GetText(side)};
        }
        #endregion
    }
}
