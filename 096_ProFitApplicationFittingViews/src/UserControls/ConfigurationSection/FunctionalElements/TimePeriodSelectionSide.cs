using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.ConfigurationSection.FunctionalElements
{
    /// <summary>
    /// One ear's part of the ear-to-ear time period selection in the configuration panel; its data context is that
    /// side's time period selection view model, and it shows the model through the data templates the resources give
    /// for it.
    /// </summary>
    public class TimePeriodSelectionSide : ContentControl
    {
        public TimePeriodSelectionSide()
        {
            // The side's view model is shown as the content, so a data template for its type draws it.
            SetBinding(ContentProperty, new System.Windows.Data.Binding());
        }
    }
}
