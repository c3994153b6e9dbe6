/*
 * Holds the text shown by the UI-blocking view; setting TextToDisplay raises a change notification
 * so bindings refresh.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.UiBlocking
{
    public class UiBlockingDialogViewModel : PropertyChangedViewModel
    {
        private string textToDisplay;
        public string TextToDisplay
        {
            get => textToDisplay;
            set => SetProperty(ref textToDisplay, value);
        }
    }
}
