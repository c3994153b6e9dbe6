/*
 * Supplies the license text, a close command and a print command to the license agreement view.
 * The text is read once in the constructor from the assembly resources, using the current locale
 * and target audience, and never changes afterwards. Closing goes through the dialog object passed
 * in. Printing sends the same text that is displayed.
 */
using ProFit.Application.GlobalViews.Properties;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using Zenrovio.Shared.Framework.MVVM;
using System.Globalization;
using System.Windows.Input;
using ProFit.Framework.Components;
using System.Diagnostics.CodeAnalysis;
using ProFit.Controls.CustomMessageCore;

namespace ProFit.Application.GlobalViews.Dialogs
{
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess")]
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1203:ConstantsMustAppearBeforeFields")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Legacy")]
    public sealed class EndUserLicenseAgreementViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// The owning dialog, which this view model asks to close.
        /// </summary>
        readonly IWPFDialog _dialog;

        public EndUserLicenseAgreementViewModel(IWPFDialog dialog)
        {
            _dialog = dialog;
            CloseCommand = new DelegateCommand(ExecuteClose);
            PrintCommand = new DelegateCommand(ExecutePrint);
            // The resource lookup uses this culture. ResourceManager falls back to neutral
            // resources when the locale has no localized entry.
            var cultureInfo = new CultureInfo(TranslationContext.CurrentLocale);

            // Load the resource lookup depending on the target audience.
            if (TranslationContext.CurrentTargetAudience == "SyleVo")
            {
                // Only the exact audience string "SyleVo" selects the alternate resource key;
                // every other audience gets "EULA".
                LicenseText = Properties.Resources.ResourceManager.GetString("EULA_SyleVo", cultureInfo);
            }
            else
            {
                LicenseText = Properties.Resources.ResourceManager.GetString("EULA", cultureInfo);
            }
        }

        #region Properties

        public ICommand CloseCommand { get; }

        public ICommand PrintCommand { get; }

        public string LicenseText { get; }

        #endregion //Properties

        #region Commands

        // CloseCommand
        private void ExecuteClose(object obj)
        {
            // The view model does not close anything itself; it delegates closing to the injected
            // dialog.
            _dialog.PerformClose();
        }

        private void ExecutePrint(object obj)
        {
            // Prints exactly the string held in LicenseText, so the printed copy matches what is
            // on screen.
            RichTextPrinter.Print(LicenseText);
        }

        #endregion //Commands
    }
}
