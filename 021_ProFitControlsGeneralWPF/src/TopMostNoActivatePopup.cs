/*
 * Popup that always asks ConfigurablePopup to keep its window topmost.
 */
using System.Windows;
using System.Windows.Interop;

namespace ProFit.Controls.General.WPF
{
    public class TopMostNoActivatePopup : ConfigurablePopup
    {
        public override bool IsTopMost => true;
    }
}
