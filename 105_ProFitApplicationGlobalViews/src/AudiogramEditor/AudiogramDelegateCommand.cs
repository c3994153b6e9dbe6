/*
 * Wraps an execute action and an optional can-execute function as a WPF ICommand for the editor's
 * bindings.
 */
using System;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public class AudiogramDelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;

        public AudiogramDelegateCommand(Action<object> executeAction, Func<bool> canExecuteFunc)
        {
            _execute = executeAction;
            _canExecute = canExecuteFunc;
        }

        #region ICommand Members

        /// <summary>
        /// Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
        /// CanExecute on its own input and focus changes and the class needs no raise method.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        bool ICommand.CanExecute(object parameter)
        {
            // A null function means the command is always enabled, and the command parameter is
            // not passed to the function.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // A null action makes Execute a no-op.
            if (_execute != null)
            {
                _execute(parameter);
            }
        }

        #endregion
    }
}
