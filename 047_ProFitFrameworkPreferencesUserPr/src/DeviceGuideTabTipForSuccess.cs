/*
 * Ties one device-guide tip to two preferences, its text and an include flag, and stages every
 * change through the manager as a pending value. A stored empty text stands for the default: the
 * constructor fills in DefaultText, and the Text setter saves String.Empty whenever the text
 * equals the default.
 */
using System;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class DeviceGuideTabTipForSuccess
    {
        #region Properties

        readonly UserPreferencesManager _userPreferencesManager;
        readonly UserPreference _textPreference;
        readonly UserPreference _includePreference;

        string _text;
        bool _include;

        public string DefaultText { get; private set; }

        public string Text
        {
            get { return _text; }

            // Example: setting "" stages "", resets _text to DefaultText, sets Include to false,
            // then stages String.Empty. Setting the default text itself first stages it, then
            // overwrites it with String.Empty.
            set
            {
                if(String.Equals(_text, value, StringComparison.CurrentCulture)) return;

                _text = value;

                UpdateTextPreference();

                // If we set text to empty string, reset as default and clear the Include checkbox
                if(String.IsNullOrEmpty(_text))
                {
                    _text = DefaultText;

                    Include = false;
                }

                if(String.Equals(_text, DefaultText, StringComparison.CurrentCulture))
                {
                    _userPreferencesManager.SetPendingStringPreference(_textPreference, String.Empty);
                }
            }
        }

        public bool Include
        {
            get { return _include; }

            set
            {
                // An unchanged value returns early, so no pending write is staged for it.
                if(_include == value) return;

                _include = value;

                UpdateIncludePreference();
            }
        }

        #endregion

        #region Methods

        public DeviceGuideTabTipForSuccess(UserPreferencesManager userPreferencesManager, UserPreference textPreference, UserPreference includePreference, string defaultText)
        {
            _userPreferencesManager = userPreferencesManager;
            _textPreference = textPreference;
            _includePreference = includePreference;
            DefaultText = defaultText;

            _include = _userPreferencesManager.GetBoolPreference(_includePreference);
            _text = _userPreferencesManager.GetStringPreference(_textPreference);

            // Goes through the Text setter, so a blank stored text causes String.Empty to be
            // staged again rather than the default text.
            if(String.IsNullOrWhiteSpace(_text)) Text = DefaultText;
        }

        void UpdateTextPreference()
        {
            if(_userPreferencesManager == null) return;

            _userPreferencesManager.SetPendingStringPreference(_textPreference, Text);
        }

        void UpdateIncludePreference()
        {
            if(_userPreferencesManager == null) return;

            _userPreferencesManager.SetPendingBoolPreference(_includePreference, Include);
        }

        #endregion
    }
}
