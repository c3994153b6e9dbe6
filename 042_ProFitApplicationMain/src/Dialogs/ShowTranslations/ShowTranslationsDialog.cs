/*
 * Sets up a resizable 300 by 400 modal-wrapped dialog titled "Show Translations" that hosts a new
 * ShowTranslationsView as its content.
 */
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Dialogs.ShowTranslations
{
    public  class ShowTranslationsDialog : WPFDialog
    {
        public ShowTranslationsDialog()
        {
            IsUsingModalWrapper = true;
            Content = new ShowTranslationsView();
            Title = "Show Translations";
            Width = 300;
            Height = 400;
            ResizeMode = System.Windows.ResizeMode.CanResize;
        }
    }
}
