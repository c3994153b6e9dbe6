using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A radio button of a popup's button group (the lower graph choices); it looks and works as a radio button,
    /// styles naming its type aside.
    /// </summary>
    public class PopupRadioButton : RadioButton
    {
    }
}
