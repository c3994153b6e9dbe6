/*
 * A command that also carries a caption, tooltip and availability, with changes announced through
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Zenrovio.Shared.Framework.MVVM
{
    public interface IButtonCommand : ICommand, INotifyPropertyChanged
    {
        bool IsAvailable { get; }

        string Caption { get; }

        string ToolTip { get; }
    }

}
