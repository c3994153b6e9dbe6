using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Base interface that any class that defines commands to be 
    /// accessed by WPF through data binding should implement.
    /// </summary>
    public interface ICommandProvider
    {
        /// <summary>
        /// Resolves a command by string key, so bindings can look commands up by name.
        /// </summary>
        ICommand GetCommand(string key);
    }
}
