using System;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// A message shown over the audiogram editor (written from the editor's use of it): a title, a
    /// text and an OK button set by SetOkMessage; OK and Cancel run the actions it was given.
    /// </summary>
    public class AudiogramOverlayViewModel : PropertyChangedViewModel
    {
        public AudiogramOverlayViewModel(Action okAction, Action cancelAction)
        {
            OkCommand = new DelegateCommand(_ => okAction());
            CancelCommand = new DelegateCommand(_ => cancelAction());
        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string OkButtonText { get; private set; }

        public bool IsOkButtonVisible { get; private set; }

        public void SetOkMessage(string title, string message, string okButtonText)
        {
            Title = title;
            Message = message;
            OkButtonText = okButtonText;
            IsOkButtonVisible = true;
            OnPropertyChanged("Title");
            OnPropertyChanged("Message");
            OnPropertyChanged("OkButtonText");
            OnPropertyChanged("IsOkButtonVisible");
        }
    }
}
