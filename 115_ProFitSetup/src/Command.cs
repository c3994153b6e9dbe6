using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ProFit.Setup
{
    /// <summary>
    /// This class serves as a Command that can be used for Button clicks and other things
    /// </summary>
    internal class Command : ICommand
    {
        #region Fields

        /// <summary>
        /// Empty in the single-argument constructor, in which case no property is watched and the
        /// command is always executable.
        /// </summary>
        private string _canExecutePropertyName;
        private Action<object> _action;
        private bool _canExecute = true;

        #endregion Fields

        #region Constructors

        public Command(Action<object> action)
        {
            _action = action;
        }

        /// <summary>
        /// Constructs a command that can second guess whether an Execute can happen. Mainly for
        /// situations where the commands Execute method creates an infinite Execute loop. For example
        /// the save command of our application allows the user to do "Save As" and continuous "Save"s.
        /// When the application is placed in a paused state and "Save" has been called, then we would
        /// like to be able to call "Save" again but not "Save As" in a Paused state.
        /// </summary>
        public Command(Action<object> action, INotifyPropertyChanged model, string canExecutePropertyName)
        {
            _action = action;
            _canExecutePropertyName = canExecutePropertyName;
            // The starting value is read from the model right away, so CanExecute is correct
            // before any change notification arrives.
            _canExecute = GetCanExecute(model);

            // The model keeps a reference to this command through the handler for as long as the
            // model lives.
            model.PropertyChanged += OnCanExecutePropertyChanged;
        }

        private void OnCanExecutePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications for other properties are ignored; CanExecuteChanged is raised only
            // when the watched value actually flips.
            if (e.PropertyName == _canExecutePropertyName)
            {
                bool tempCanExecute = GetCanExecute(sender);
                if (tempCanExecute != _canExecute)
                {
                    _canExecute = tempCanExecute;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private bool GetCanExecute(object sender)
        {
            // The property is found by name through reflection and must exist and return bool,
            // otherwise this throws.
            return (bool)sender.GetType().GetProperty(_canExecutePropertyName).GetValue(sender, null);
        }

        #endregion Constructors

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        #endregion ICommand Members

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public void Execute(object parameter)
        {
            if (_canExecute)
            {
                _action(parameter);
            }
            else
            {
                // Calling Execute while disabled throws instead of silently doing nothing.
                throw new Exception("The CanExecute flag is set to false so we should not be executing this command");
            }
        }

        #endregion ICommand Members
    }
}
