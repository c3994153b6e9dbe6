using System;
using System.Windows.Input;

namespace Zenrovio.Shared.Framework.MVVM
{
    /// <summary>
    ///  This is a wrapper for another command.
    /// This allows us to wrap a command and intercept the 
    /// CanExecute and Execute implementations to add/remove
    /// some other behavior.  This command passes everything else
    /// on to the wrapped command.
    /// </summary>
    public class WrappedCommand : CommandBase
    {
        private Func<object, bool> _canExecuteOverride;

        private Action<object> _executeOverride;

        /// <summary>
        /// Null makes the base use the application's dispatcher, whatever dispatcher the inner
        /// command uses.
        /// </summary>
        public WrappedCommand(ICommand wrappedCommand, Action<object> executeOverride = null, Func<object, bool> canExecuteOverride = null) : base(null)
        {
            InnerCommand = wrappedCommand;
            _executeOverride = executeOverride;
            _canExecuteOverride = canExecuteOverride;

            // The inner command's CanExecuteChanged is re-raised as this command's own. Bound
            // controls then re-query CanExecute, including any override.
            wrappedCommand.CanExecuteChanged += WrappedCommand_CanExecuteChanged;
        }

        public ICommand InnerCommand { get; }

        public override bool CanExecute(object parameter)
        {
            // A non-null override replaces the inner check entirely.
            return _canExecuteOverride?.Invoke(parameter) ?? InnerCommand.CanExecute(parameter);
        }

        public override void Execute(object parameter)
        {
            if (_executeOverride != null)
            {
                _executeOverride(parameter);
            }
            else
            {
                InnerCommand.Execute(parameter);
            }
        }

        private void WrappedCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            FireCanExecuteChanged();
        }
    }

}
