/*
 * Shown only when the ShowTranslationStrings app setting is true, with a null value counting as
 * false, and opens a new ShowTranslationsDialog as a non-modal window over the main controller's
 * view.
 */
using ProFit.Application.Main.Dialogs.ShowTranslations;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class ShowTranslationsCommand : ButtonCommandBase
    {
        public ShowTranslationsCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption => "Show Translations...";

        public override bool IsAvailable => AppConfigSettings.GetAppSettingBool("ShowTranslationStrings").GetValueOrDefault();

        public override void Execute(object parameter)
        {
            new ShowTranslationsDialog().ShowNonModal(ProFitController.Instance.View);
        }
    }
}
