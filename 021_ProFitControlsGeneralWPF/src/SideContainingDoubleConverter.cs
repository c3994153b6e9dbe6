/*
 * Containment converter that gives 1.0 when the parameter side is included and 0.0 otherwise.
 */
namespace ProFit.Controls.General.WPF
{
    public class SideContainingDoubleConverter : SideContainingConverterBase<double>
    {
        public SideContainingDoubleConverter()
        {
            OnContained = 1.0;
            OnNotContained = 0.0;
        }
    }
}
