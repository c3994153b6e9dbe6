/*
 * Supplies the UI Automation peer for UpDownSingleContextControl, built on the standard
 * framework-element peer and adding no behaviour of its own.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;

namespace ProFit.Controls.General.WPF
{
  public class UpDownSingleContextAutomationPeer : FrameworkElementAutomationPeer
  {
    #region Public Methods

    public UpDownSingleContextAutomationPeer(UpDownSingleContextControl control)
      : base(control)
    {
    }

    #endregion Public Methods
  }
}
