/*
 * What a button view binds to: the command, its caption and tooltip, availability and automation
 * id.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Zenrovio.Shared.Framework.MVVM
{
    public interface IButtonViewModel : INotifyPropertyChanged
    {
        ICommand Command { get; }

        bool IsAvailable { get; }

        string Caption { get; }

        string ToolTip { get; }

        string AutomationId { get; }
    }

}
