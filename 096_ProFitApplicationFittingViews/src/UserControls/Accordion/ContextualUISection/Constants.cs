namespace ProFit.Application.FittingViews.UserControls.Accordion.ContextualUISection
{
    /// <summary>
    /// Fixed values of the contextual UI panel's switch: its automation name and the state it shows.
    /// </summary>
    public static class Constants
    {
        public const string IsEnabled = nameof(IsEnabled);

        public const bool BoolValue = true;
    }
}
