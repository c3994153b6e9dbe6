/*
 * A ConfigurablePopup whose IsTopMost override always reports false.
 */
namespace ProFit.Controls.General.WPF
{
    public class NonTopMostPopup : ConfigurablePopup
    {
        public override bool IsTopMost => false;
    }
}
