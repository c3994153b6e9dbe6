using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFitStringEnums;
using ProFit.Framework.Components;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// Interaction logic for CustomWpfMessageBox
    /// </summary>
    public partial class SimpleCustomWpfMessageBox : UserControl, ICloseableDialog
    {
        #region Private Data

        private readonly string _message;
        private readonly string _caption;
        private readonly MessageBoxButtons _buttons;
        private readonly CustomMessageBoxIcon _icon;
        private bool _messageIsMarkdown;
        private IUriCommandResolver _uriCommandResolver;

        #endregion // Private Data

        #region Constructors

        /// <summary>
        /// Only this constructor fills the fields that the instance Show method passes to its view
        /// model; caption becomes the window title.
        /// </summary>
        public SimpleCustomWpfMessageBox(string message = "", string caption = "", MessageBoxButtons buttons = MessageBoxButtons.Ok, CustomMessageBoxIcon icon = CustomMessageBoxIcon.None, bool messageIsMarkdown = false, IUriCommandResolver uriCommandResolver = null)
        {
            InitializeComponent();

            _message = message;
            _caption = caption;
            _buttons = buttons;
            _icon = icon;
            _messageIsMarkdown = messageIsMarkdown;
            _uriCommandResolver = uriCommandResolver;
        }

        /// <summary>
        /// Used by the static Show overloads, which set DataContext themselves, so the instance
        /// fields stay at their defaults.
        /// </summary>
        private SimpleCustomWpfMessageBox()
        {
            InitializeComponent();
        }

        #endregion // Constructors

        #region Public Interface

        /// <summary>
        /// Initialize the common message box response strings this class needs to match buttons to actions
        /// </summary>
        /// <param name="okString"></param>
        /// <param name="cancelString"></param>
        /// <param name="abortString"></param>
        /// <param name="retryString"></param>
        /// <param name="ignoreString"></param>
        /// <param name="yesString"></param>
        /// <param name="noString"></param>
        public static void Initialize(string okString, string cancelString, string abortString, string retryString, string ignoreString, string yesString, string noString )
        {
            // These are static, so they change the labels of every box shown afterwards. The view
            // reads them through x:Static, which is evaluated once when the view loads and does
            // not track later changes.
            SimpleCustomWpfMessageBoxViewModel.OKString = okString;
            SimpleCustomWpfMessageBoxViewModel.CancelString = cancelString;
            SimpleCustomWpfMessageBoxViewModel.AbortString = abortString;
            SimpleCustomWpfMessageBoxViewModel.RetryString = retryString;
            SimpleCustomWpfMessageBoxViewModel.IgnoreString = ignoreString;
            SimpleCustomWpfMessageBoxViewModel.YesString = yesString;
            SimpleCustomWpfMessageBoxViewModel.NoString = noString;
        }

        /// <summary>
        /// When set, every box is handed to this function instead of a local TopMostDialog, and the
        /// owner and PerformClose wiring in ShowWpfMessageBox are skipped.
        /// </summary>
        public static Func<String, Object, Object> ShowWpfDialogFunction { get; set; }    //This will be initialized to DialogService.ShowWpfDialog by WindowManager (see Bridgeport for example)

        public Action PerformClose { get; set; }    //This will be set by the show function to allow external closing
        /// <summary>
        /// Stays null when the dialog closes without a button press, for example through
        /// ForceClose.
        /// </summary>
        public string Result { get; private set; }

        public string Show()
        {
            // The view model is built here rather than in the constructor, so calling Show again
            // replaces any text set earlier through Text.
            DataContext = new SimpleCustomWpfMessageBoxViewModel
            {
                Message = _message,
                Buttons = _buttons,
                Icon = _icon,
                MessageIsMarkdown = _messageIsMarkdown, 
                UriCommandResolver = _uriCommandResolver
            };

            // The disposable cursor is disposed after the modal dialog returns, so the previous
            // cursor comes back only once the user has answered.
            using (var disposableCursor = ApplicationCursorManager.SetDisposableCursor(CursorType.Normal))
            {
                // Hiding the override cursor makes the dialog display in the normal, 
                // user set size and position when in Edit Mode.
                Mouse.OverrideCursor = null;
                Mouse.UpdateCursor(); //  Force Cursor Update
                // The owner is passed as null, so when no host function is set the dialog always
                // takes the CenterOwner branch.
                ShowWpfMessageBox(_caption, null, this);
                return Result;
            }
        }

        public void Close()
        {
            // Does nothing until a show path has set PerformClose.
            PerformClose?.Invoke();
        }

        public void ForceClose()
        {
            Close();
        }

        /// <summary>
        /// The Text property can be displayed
        /// as XAML in the Message text control.  
        /// </summary>
        public string Text
        {
            // Write-only, and it casts DataContext, so it throws if called before Show has created
            // the view model.
            set
            {
                ((SimpleCustomWpfMessageBoxViewModel)DataContext).Message = value;
            }
        }

        /// <summary>
        /// Show modal dialog using static wpf helper.
        /// </summary>
        /// <param name="title">the title of the dialog</param>
        /// <param name="topMostDialogOwner">the dialog owner of this WPF window</param>
        /// <param name="messageBoxView">an instance of <see cref="SimpleCustomWpfMessageBox"/> view that would be shown inside the wpf window.</param>
        private static void ShowWpfMessageBox(string title, ITopMostDialogOwner topMostDialogOwner, SimpleCustomWpfMessageBox messageBoxView)
        {
            // In this branch the function alone decides whether the call blocks, and Result is
            // read straight after it returns.
            if (ShowWpfDialogFunction != null)
            {
                ShowWpfDialogFunction(title, messageBoxView);
                return;
            }

            //create a window to contain our custom message box
            TopMostDialog dialog = new TopMostDialog() { Title = title, ShowSystemMenu = false, Content = messageBoxView, Uid = string.Format("MsgDialog_{0}", title) };
            // SetModal and SetOwner are called before ShowDialog, because the window is set up
            // before it is shown.
            dialog.SetModal(true);

            // If we have an owner, set up the window to center on the screen, otherwise use the default behavior of relative the overall XBrowser Window 
            if (topMostDialogOwner != null)
            {
                dialog.SetOwner(topMostDialogOwner);
                dialog.WindowStartupLocation = WindowStartupLocation.Manual;
                //we need to re center our dialog once it is fully created and has a size
                dialog.SourceInitialized += (sender, e) =>
                {
                    // The handler runs once the window has a native handle and a size, which
                    // centering needs; the Owner check covers an owner that was never attached.
                    if ((sender as TopMostDialog)?.Owner != null)
                    {
                        WPFUtilities.CenterWindowOnElement((sender as TopMostDialog), (sender as TopMostDialog)?.Owner);
                    }
                };
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowInTaskbar = true;
            }

            // This must be wired before ShowDialog, because ShowDialog blocks until the dialog
            // closes.
            if (messageBoxView != null)
                messageBoxView.PerformClose = dialog.ForceClose;   // Enable external forced closing

            //make dialog modal
            //show the dialog as a modal dialog
            dialog.ShowDialog();
        }


        /// <summary>
        /// Show modal dialog using static wpf helper.
        /// </summary>
        /// <param name="headerMessage">the header message text to display within the MessageBox Header, leave null if not needed</param>
        /// <param name="message">the message text to display within the MessageBox</param>
        /// <param name="caption">the caption of the window of the message box dialog</param>
        /// <param name="buttons">the buttons displayed somwehere within our MessageBox dialog</param>
        /// <param name="icon">the icon displayed within our Messagebox dialog</param>
        /// <param name="automationID">the id used within our automation environment</param>
        /// <param name="topMostDialogOwner">The dialog owner of WPF Window, when its null TopMostDialog will be shown in the front of a screen</param>
        public static string Show(string headerMessage, string message, string caption, MessageBoxButtons buttons = MessageBoxButtons.Ok,
            CustomMessageBoxIcon icon = CustomMessageBoxIcon.None, string automationID = "", ITopMostDialogOwner topMostDialogOwner = null)
        {
            var messageBoxView = new SimpleCustomWpfMessageBox();
            // A null headerMessage makes the XAML trigger collapse the header line; an empty
            // string leaves an empty line showing.
            SimpleCustomWpfMessageBoxViewModel viewModel = new SimpleCustomWpfMessageBoxViewModel { HeaderMessage = headerMessage, Message = message, Buttons = buttons, Icon = icon, AutomationId = automationID };
            messageBoxView.DataContext = viewModel;

            using (var disposableCursor = ApplicationCursorManager.SetDisposableCursor(CursorType.Normal))
            {
                // Hiding the override cursor makes the dialog display in the normal, 
                // user set size and position when in Edit Mode.
                Mouse.OverrideCursor = null;
                Mouse.UpdateCursor();  //  Force Cursor Update
                ShowWpfMessageBox(caption, topMostDialogOwner, messageBoxView);
                return messageBoxView.Result;
            }
        }

        public static string Show(string message, string caption = "",
            MessageBoxButtons buttons = MessageBoxButtons.Ok, CustomMessageBoxIcon icon = CustomMessageBoxIcon.None, string automationID = "", ITopMostDialogOwner topMostDialogOwner = null)
        {
            // The cast picks the string overload over the UIElement one, since a bare null
            // argument would be ambiguous.
            return Show(null as string, message, caption, buttons, icon, automationID, topMostDialogOwner);
        }

        public static string Show(UIElement content, string caption = "",
            MessageBoxButtons buttons = MessageBoxButtons.Ok, CustomMessageBoxIcon icon = CustomMessageBoxIcon.None, string automationID = "", ITopMostDialogOwner topMostDialogOwner = null, bool messageIsMarkdown = false, IUriCommandResolver uriCommandResolver = null)
        {
            var messageBoxView = new SimpleCustomWpfMessageBox();
            // Message is empty and the text area is collapsed, so only the given content shows,
            // along with the buttons.
            messageBoxView.DataContext = new SimpleCustomWpfMessageBoxViewModel { Message = string.Empty, Buttons = buttons, Icon = icon, AutomationId = automationID, MessageIsMarkdown = messageIsMarkdown, UriCommandResolver = uriCommandResolver };

            messageBoxView.LayoutRootText.Visibility = System.Windows.Visibility.Collapsed;
            // Adding an element that already has a visual parent throws, so the content must not
            // be in a tree already.
            messageBoxView.LayoutRootContent.Children.Add(content);

            using (var disposableCursor = ApplicationCursorManager.SetDisposableCursor(CursorType.Normal))
            {
                // Hiding the override cursor makes the dialog display in the normal, 
                // user set size and position when in Edit Mode.
                Mouse.OverrideCursor = null;
                Mouse.UpdateCursor();  //  Force Cursor Update
                ShowWpfMessageBox(caption, topMostDialogOwner, messageBoxView);
                return messageBoxView.Result;
            }
        }

        public static string ShowWithCustomButtons(string message = "", string caption = "",
            string button1Label = "", bool isButton1Default = false,
            CustomMessageBoxIcon icon = CustomMessageBoxIcon.None, string automationID = "", ITopMostDialogOwner topMostDialogOwner = null, bool messageIsMarkdown = false, IUriCommandResolver uriCommandResolver = null)
        {
            return ShowWithCustomButtons(message, caption, button1Label, isButton1Default, null, false, icon, automationID, topMostDialogOwner, messageIsMarkdown, uriCommandResolver);
        }

        public static string ShowWithCustomButtons(string message = "", string caption = "",
            string button1Label = "", bool isButton1Default = false,
            string button2Label = "", bool isButton2Default = false,
            CustomMessageBoxIcon icon = CustomMessageBoxIcon.None, string automationID = "", ITopMostDialogOwner topMostDialogOwner = null, bool messageIsMarkdown = false, IUriCommandResolver uriCommandResolver = null)
        {
            var messageBoxView = new SimpleCustomWpfMessageBox();
            // A null or empty button2Label shows only Custom1. Example: ("Save", "") gives
            // Custom1, ("Save", "Discard") gives Custom1Custom2.
            CustomMessageBoxButtons buttons = string.IsNullOrEmpty(button2Label) ? CustomMessageBoxButtons.Custom1 : CustomMessageBoxButtons.Custom1Custom2;
            SimpleCustomWpfMessageBoxViewModel viewModel = new SimpleCustomWpfMessageBoxViewModel
            {
                Message = message,
                Buttons = (MessageBoxButtons)buttons,
                CustomButton1Label = button1Label,
                CustomButton1IsDefault = isButton1Default,
                CustomButton2Label = button2Label,
                CustomButton2IsDefault = isButton2Default,
                Icon = icon,
                AutomationId = automationID,
                MessageIsMarkdown = messageIsMarkdown, 
                UriCommandResolver = uriCommandResolver
            };
            messageBoxView.DataContext = viewModel;

            using (var disposableCursor = ApplicationCursorManager.SetDisposableCursor(CursorType.Normal))
            {
                // Hiding the override cursor makes the dialog display in the normal, 
                // user set size and position when in Edit Mode.
                Mouse.OverrideCursor = null;
                Mouse.UpdateCursor(); //  Force Cursor Update
                ShowWpfMessageBox(caption, topMostDialogOwner, messageBoxView);
                return messageBoxView.Result;
            }
        }

        #endregion //Public Interface

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                // For a custom button the Tag is bound to its label, so the result is the label
                // text itself rather than one of the CustomMessageBoxResult values.
                Result = (string)btn.Tag;
                // Throws if PerformClose was never set, which happens when a host-supplied
                // ShowWpfDialogFunction does not assign it.
                PerformClose();
            }
        }
    }
}
