/*
 * Wraps one tip's text and include flag. Empty text falls back to a default text and clears the
 * include flag. Any real change runs a callback supplied by the owner.
 */
using System;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public class DeviceGuideTabTipForSuccessViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Lets the getter always return something callable, so the setters can invoke the callback
        /// without checking for null.
        /// </summary>
        private static readonly Action NullAction = () => { };

        private readonly string _defaultText;
        private string _text;
        private bool _include;

        private Action _onValueChangedAction;

        public DeviceGuideTabTipForSuccessViewModel(string text, bool include, string defaultText)
        {
            _text = text;
            _include = include;
            _defaultText = defaultText;

            if (string.IsNullOrEmpty(text))
            {
                _text = _defaultText;
            }
        }

        public Action OnValueChangedAction
        {
            get { return _onValueChangedAction ?? NullAction; }
            set { _onValueChangedAction = value; }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // Unchanged values return early and run no callback.
                if (!SetProperty(ref _text, value, nameof(Text))) return;

                if (string.IsNullOrEmpty(_text))
                {
                    // Clearing the text restores the default and excludes the tip. The nested set
                    // and the Include change can each fire the callback before the final call
                    // below.
                    Text = _defaultText;
                    Include = false;
                }

                OnValueChangedAction();
            }
        }

        public bool Include
        {
            get { return _include; }
            set
            {
                if (!SetProperty(ref _include, value, nameof(Include))) return;
                OnValueChangedAction();
            }
        }
    }
}
