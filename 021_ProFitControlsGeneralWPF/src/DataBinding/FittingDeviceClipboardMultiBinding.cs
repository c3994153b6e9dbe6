using System.Windows.Data;

namespace ProFit.Controls.General.WPF.DataBinding
{
    /// <summary>
    /// A multi-binding the fitting views write in markup over the fitting device's values (the graph display control
    /// sizes itself from the device and its product lines through it); it binds as a plain MultiBinding.
    /// </summary>
    public class FittingDeviceClipboardMultiBinding : MultiBinding
    {
    }
}
