namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// The various colors we have to choose from
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ThemeColor
    {
        /// <summary>
        /// Members are resolved by name, so renaming one breaks lookups.
        /// </summary>
        PrimaryBackgroundColorBegin,
        PrimaryBackgroundColorEnd,
        DefaultFontColor,
        ButtonHighlightPrimaryDark,
        ButtonHighlightPrimaryLight,
    }
}
