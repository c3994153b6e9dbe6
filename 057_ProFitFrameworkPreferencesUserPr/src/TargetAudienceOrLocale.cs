namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// A target audience or a locale as the user picks it: its name (the value stored) and the
    /// description shown.
    /// </summary>
    public class TargetAudienceOrLocale
    {
        public TargetAudienceOrLocale(string name, string description)
        {
            Name = name;
            Description = string.IsNullOrEmpty(description) ? name : description;
        }

        public string Name { get; }

        public string Description { get; }

        public override string ToString()
        {
            return Description;
        }
    }
}
