using System;

namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// The name an enumeration member is saved under in the preferences document.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SavableUserPreferenceAttribute : Attribute
    {
        public SavableUserPreferenceAttribute(string savedName)
        {
            SavedName = savedName;
        }

        public string SavedName { get; }
    }
}
