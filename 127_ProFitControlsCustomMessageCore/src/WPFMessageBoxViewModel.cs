using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Interaction logic for WPFMessageBox
    /// </summary>
    public class WPFMessageBoxViewModel : PropertyChangedViewModel, ICloseableDialog
    {
        #region ICloseableDialog members

        /// <summary>
        /// Function to call to close the window.
        /// </summary>
        private Action _performClose;
        public Action PerformClose
        {
            get { return _performClose; }
            set { _performClose = value; }
        }

        #endregion //ICloseableDialog members

        // Text for the message contents
        public string MessageText { get; set; }

        // Enum for icon to show.  (Default is to have none)
        private MessageBoxImage _WPFMessageBoxIcon;
        public MessageBoxImage WPFMessageBoxIcon
        {
            get { return _WPFMessageBoxIcon; }
            set
            {
                SetProperty(ref _WPFMessageBoxIcon, value);
            }
        }

        // A list of buttons to display, each one returning its own value when clicked.
        private List<WPFMessageBoxButton> _ButtonList;
        public List<WPFMessageBoxButton> ButtonList
        {
            get { return _ButtonList; }
            set
            {
                // Wires each button to set Result to its own return value. A null list throws
                // here. Copying the loop variable keeps each button's closure apart.
                foreach (var button in value)
                {
                    var btn1 = button;
                    button.ButtonCommand = new DelegateCommand(sender => ButtonClick_Command(btn1.ButtonReturnValue));
                }

                // Neither this setter nor MessageText raises PropertyChanged, so RefreshBindings
                // is needed if they change while the dialog is open.
                _ButtonList = value;
            }
        }

        public object Result { get; set; }

        /// <summary>
        /// Callback for the ButtonClick command 
        /// </summary>
        /// <param name="returnValue">Value to return back to caller (set by the buttons and their code)</param>
        private void ButtonClick_Command(object returnValue)
        {
            // Set the result for the return to the calling function.
            this.Result = returnValue;
            this.FireCloseCommandExecuted();
        }

        public WPFMessageBoxViewModel()
        {
            // By default, closing from outside goes through the same event a button click uses,
            // but it leaves Result unchanged.
            this._performClose = new Action(() =>
            {
                FireCloseCommandExecuted();
            });
        }

        public event EventHandler CloseCommandExecuted;

        /// <summary>
        /// method that fires the CloseCommandExecuted event
        /// </summary>
        private void FireCloseCommandExecuted()
        {
            CloseCommandExecuted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// method that calls OnPropertyChanged for every property on this view model
        /// </summary>
        public void RefreshBindings()
        {
            // A null property name tells WPF bindings to refresh every property.
            this.OnPropertyChanged(null);
        }
    }
}
