namespace ProFit.Application.FittingViews.RealTime {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Zenrovio.Shared.Framework.MVVM;
    using Zenrovio.Shared.Controls.WPF;

    /// <summary>
    /// Represents information about a display style.
    /// </summary>
    public class DisplayStyleInfo : PropertyChangedViewModel {
        /// <summary>
        /// An action that sets the current state of the display style.
        /// </summary>
        private readonly Action<object> _executeCommand;

        /// <summary>
        /// A function that defines if the option is checked.
        /// </summary>
        private readonly Func<bool> _isCheckedFunc;
        /// <summary>
        /// The can-execute test for ClickCommand, passed through unchanged to DelegateCommand.
        /// </summary>
        private readonly Func<object, bool> _canExecuteFunc;

        /// <summary>
        /// A delegate command to toggle the checked value of the display style option.
        /// </summary>
        private DelegateCommand _clickCommand;

        /// <summary>
        /// Initializes an instance of the <see cref="DisplayStyleInfo"/> class.
        /// </summary>
        /// <param name="name">The UI label.</param>
        /// <param name="displayStyle">The display style option.</param>
        /// <param name="executeCommand">An action that sets the current state of the display style.</param>
        /// <param name="isCheckedFunc">A function that returns true if the display style is checked.</param>
        /// <param name="canExecuteFunc">A function that defines if the click command can execute.</param>
        public DisplayStyleInfo(string name, int displayStyle, Action<object> executeCommand, Func<bool> isCheckedFunc, Func<object, bool> canExecuteFunc) {
            Name = name;
            DisplayStyle = displayStyle;
            _executeCommand = executeCommand;
            _isCheckedFunc = isCheckedFunc;
            _canExecuteFunc = canExecuteFunc;
        }

        /// <summary>
        /// Gets the Name Value.
        /// </summary>
        public string Name {
            get;
        }

        /// <summary>
        /// Gets the display style
        /// </summary>
        public int DisplayStyle {
            get;
        }

        /// <summary>
        /// Gets a command that toggles the selected state to be checked.
        /// </summary>
        public ICommand ClickCommand {
            get {
                if (_clickCommand == null) {
                    // Created once on first read and then reused, so UpdateCheckedState can
                    // re-query the same instance the view is bound to. Before the first read there
                    // is nothing to re-query, which is why that call uses a null-conditional.
                    _clickCommand = new DelegateCommand(
                       _executeCommand,
                       _canExecuteFunc
                    );
                }

                return _clickCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the item is checked.
        /// </summary>
        public bool IsChecked {
            get {
                return _isCheckedFunc();
            }
        }
        /// <summary>
        /// Updates the checked state of the display style item.
        /// </summary>
        public void UpdateCheckedState() {
            // IsChecked comes from a delegate, so bindings refresh only through this call.
            OnPropertyChanged("IsChecked");

            //Ensure CanExecuute is reevaluated after update.
            _clickCommand?.FireCanExecuteChanged();
        }
    }
}
