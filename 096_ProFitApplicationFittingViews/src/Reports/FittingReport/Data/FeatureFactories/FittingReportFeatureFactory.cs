/*
 * Base for report feature factories. Each subclass implements Create, and the shared marker
 * strings and helpers turn adjustment view models into the text stored in report values.
 */
#region

using ProFit.Controls.General.WPF;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public abstract class FittingReportFeatureFactory
    {
        #region Constants
        /// <summary>
        /// Marker strings written into report values for on, off and not available, and recognised
        /// by IsPredefinedStringValue.
        /// </summary>
        public static readonly string TrueStringValue = "true";
        public static readonly string FalseStringValue = "false";
        public static readonly string NotAvailableStringValue = "n/a";
        #endregion

        public abstract FittingReportFeature Create();

        #region Protected Methods

        /// <summary>
        /// Gives n/a for a missing or disabled adjustment unless ignoreNotAvailableStringValue is
        /// set; otherwise gives false or true from IsSelected.
        /// </summary>
        protected static string GetStringValueForAdjustmentViewModel(IBooleanAdjustmentViewModel viewModel, bool ignoreNotAvailableStringValue = false)
        {
            if (!ignoreNotAvailableStringValue)
            {
                if (viewModel == null || !viewModel.IsEnabled)
                {
                    return NotAvailableStringValue;
                }
            }

            if (!viewModel.IsSelected)
            {
                return FalseStringValue;
            }

            return TrueStringValue;
        }


        /// <summary>
        /// Same availability check as the boolean overload; then gives false when no choice is
        /// selected, otherwise the selected choice's name.
        /// </summary>
        protected static string GetStringValueForAdjustmentViewModel(IOptionAdjustmentViewModel viewModel, bool ignoreNotAvailableStringValue = false)
        {
            if (!ignoreNotAvailableStringValue)
            {
                if (viewModel == null || !viewModel.IsEnabled)
                {
                    return NotAvailableStringValue;
                }
            }

            if (viewModel.SelectedChoice == null)
            {
                return FalseStringValue;
            }

            return viewModel.SelectedChoice.Name;
        }


        protected static bool IsPredefinedStringValue(string s)
        {
            return s == TrueStringValue || s == FalseStringValue || s == NotAvailableStringValue;
        }
        #endregion
    }

}
