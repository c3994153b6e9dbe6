/*
 * Holds the bindable state behind the simple message box view: header and message text, button
 * set, icon, automation id, custom button labels and default flags, the markdown flag and a URI
 * command resolver, with every setter going through SetProperty. The view's Show methods fill
 * these properties before the dialog opens. The static button captions are looked up from the
 * translator once, when the type is first used, and hold null if that lookup threw. The view's
 * static Initialize method can overwrite them later.
 */
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Interaction logic for CustomMessageBox
    /// </summary>
    internal class SimpleCustomWpfMessageBoxViewModel : PropertyChangedViewModel
    {
        #region Public Properties

        /// <summary>
        /// These captions are shared by every instance, so a change here affects all message boxes
        /// shown afterwards.
        /// </summary>
        public static string OKString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnOK);   // These can be reinitialized from ProFit strings later if desired
        public static string CancelString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnCancel);
        public static string AbortString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnAbort);
        public static string RetryString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnRetry);
        public static string IgnoreString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnIgnore);
        public static string YesString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnYes);
        public static string NoString { get; set; } = GetDefaultString(ProFitStringEnums.ProFitStringKeys.btnNo);

        #endregion

        #region Private Data

        private string _headerMessage;
        private string _message;
        /// <summary>
        /// Holds either a standard button set or a negative CustomMessageBoxButtons code cast into
        /// this type, for example -1 when only one custom button is wanted.
        /// </summary>
        private MessageBoxButtons _buttons;
        private CustomMessageBoxIcon _icon;
        /// <summary>
        /// The labels are only meaningful when Buttons holds a custom code. The second label is
        /// null or empty for a single-button box.
        /// </summary>
        private string _customButton1Label;
        private string _customButton2Label;
        /// <summary>
        /// Either flag can be true, and nothing here stops both buttons from being marked as
        /// default.
        /// </summary>
        private bool _customButton1IsDefault;
        private bool _customButton2IsDefault;

        private bool _messageIsMarkdown;

        private IUriCommandResolver _uriCommandResolver;
        #endregion // Private Data

        #region Public Properties

        public string HeaderMessage
        {
            get { return _headerMessage; }
            set { SetProperty(ref _headerMessage, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public MessageBoxButtons Buttons
        {
            get { return _buttons; }
            set { SetProperty(ref _buttons, value); }
        }

        public CustomMessageBoxIcon Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        /// <summary>
        /// Starts as an empty string rather than null, unlike the other text fields.
        /// </summary>
        private string _automationId = string.Empty;
        public string AutomationId
        {
            get { return _automationId; }
            set { SetProperty(ref _automationId, value); }
        }

        public string CustomButton1Label
        {
            get { return _customButton1Label; }
            set { SetProperty(ref _customButton1Label, value); }
        }

        public string CustomButton2Label
        {
            get { return _customButton2Label; }
            set { SetProperty(ref _customButton2Label, value); }
        }

        public bool CustomButton1IsDefault
        {
            get { return _customButton1IsDefault; }
            set { SetProperty(ref _customButton1IsDefault, value); }
        }

        public bool CustomButton2IsDefault
        {
            get { return _customButton2IsDefault; }
            set { SetProperty(ref _customButton2IsDefault, value); }
        }

        public bool MessageIsMarkdown
        {
            get { return _messageIsMarkdown; }
            set { SetProperty(ref _messageIsMarkdown, value); }
        }

        /// <summary>
        /// May be null, which is the default in the view's constructor and in its Show overloads.
        /// </summary>
        public IUriCommandResolver UriCommandResolver
        {
            get { return _uriCommandResolver; }
            set { SetProperty(ref _uriCommandResolver, value); }
        }

        #endregion // Public Properties

        #region Public Methods


        #endregion // Public Methods

        #region Utility Methods

        /// <summary>
        /// Catching here keeps a translator failure from escaping a static initializer. If it
        /// escaped, it would surface as a TypeInitializationException and make the type unusable
        /// for the rest of the process.
        /// </summary>
        private static string GetDefaultString(ProFitStringEnums.ProFitStringKeys stringKey)
        {
            // Get the string associated with the passed key
            try
            {
                return ProFit.Framework.Components.UITranslator.GetString(stringKey);
            }
            catch (Exception) // if the translator is not available, there is no default string
            {
                return null;
            }
        }
        #endregion // Utility Methods
    }
}
