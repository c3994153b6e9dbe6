/*
 * Checks conversion entries in the option text boxes just before they lose keyboard focus, and
 * keeps focus in a box when its entry is invalid, after showing a message. The static range check
 * can also be called on its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    /// <summary>
    /// Interaction logic for DSLIOOptionsView.xaml
    /// </summary>
    public partial class DSLIOOptionsView : UserControl
    {
        /// <summary>
        /// Set only while the message box's Show call runs, so a focus change raised during that
        /// call does not start a second check.
        /// </summary>
        bool _showingMessage = false;
        
        public DSLIOOptionsView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Disabled elements and read-only text boxes are skipped, because the user cannot have
            // typed into them.
            if (!e.OldFocus.IsEnabled || (e.OldFocus as TextBox)?.IsReadOnly == true)
            {
                return;
            }

            if (e.NewFocus != this.cancel_button && // allow the user to cancel and return to the previous value
                (e.NewFocus as Button)?.Name != "closeButton" && // don't pop up message box, because every user intentionally moves the focus this way
                !_showingMessage)
            {
                if (!IsValidConversionEntry((sender as TextBox).Text))
                {
                    _showingMessage = true;
                    new SimpleCustomWpfMessageBox(
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DSLIOOptionsInvalidConversionEntryMessage),
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ConformMessageTitle),
                        Shared.Framework.MVVM.MessageBoxButtons.OK).Show();
                    // Marking the preview event handled cancels the focus move, so the invalid
                    // text stays focused for correction.
                    e.Handled = true;
                    _showingMessage = false;
                }
            }
        }

        /// <summary>
        /// Empty or all-whitespace text counts as no entry and passes. Any other text must parse as
        /// an int from -30 to 30 inclusive, so "30" passes while "31" and "abc" fail.
        /// </summary>
        public static bool IsValidConversionEntry(string text)
        {
            if (text.Trim() == string.Empty)
            {
                return true;
            }
            else
            {
                int units = 0;
                return int.TryParse(text, out units) && (units >= -30 && units <= 30);
            }
        }
    }

}
