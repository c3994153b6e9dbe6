using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Interaction logic for WPFMessageBoxButton
    /// </summary>
    public class WPFMessageBoxButton : PropertyChangedViewModel
    {
        // The Text to be displayed for this button
        public string ButtonText { get; set; }

        // The AutomationId to be assigned to the generated Button
        public string ButtonAutomationId { get; set; }
        
        // The return value expected if this button is clicked.
        public object ButtonReturnValue { get; set; }

        // Should the "Default" (ENTER key) action be tied to this button.
        // N.B. Clicking this button will automatically set the Result to the
        // button return value.  The DialogResult is easier to make global as
        // apposed to checking each individual buttons return value.  
        public bool IsDefault { get; set; }

        // The command that is launched when this button is clicked.
        // This delegate command is created after the List<WPFMessageBoxButton> is set
        // to the view models var
        private ICommand _buttonCommand;
        public ICommand ButtonCommand
        {
            get { return _buttonCommand; }
            set
            {
                SetProperty(ref _buttonCommand, value);
            }
        }

        public WPFMessageBoxButton()
        {

        }

        public WPFMessageBoxButton(string text, object returnValue, string automationId = null, bool isDefault = false)
        {
            ButtonText = text;
            ButtonReturnValue = returnValue;
            // An explicit id wins; otherwise the id comes from the text. Example: "Save" gives
            // "button_Save".
            ButtonAutomationId = automationId ?? "button_" + text;
            IsDefault = isDefault;
        }
    }
}
