namespace ProFit.Application.FittingLogicCore.Extensions
{
    /// <summary>
    /// Specifies the style/format of a pretty-printed <see cref="SideString"/>.
    /// </summary>
    public enum SideStringStyle
    {
        /// <summary>
        /// Retain all visible letters in lower-case
        /// </summary>
        Lowercase,

        /// <summary>
        /// Use standard English capitalization rules
        /// </summary>
        CapitalizeFirstLetter,

        /// <summary>
        /// Use Emphasis/Bolding markdown (asterisks) on visible letters multiple sides exist
        /// </summary>
        EmphasisMarkdown,

        // members the application main part (042) uses
        Description = 3,
        // 096 AutoFit styles
        ShortString = 4,
        FullString = 5,
    }
}
