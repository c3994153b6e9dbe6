namespace ProFit.Application.FittingLogicCore.Extensions
{
    /// <summary>
    /// Specifies the style/wording of a <see cref="SideString"/> to use when multiple sides exist.
    /// </summary>
    public enum SideStringPluralOption
    {
        /// <summary>
        /// Don't refer to sides at all. The extension method will still prepend the pretty-print string
        /// if it is provided and the value of <see cref="SideString.ShowPrefixAlways"/> is true.
        /// </summary>
        Implicit,

        /// <summary>
        /// Refer only to the sides using full binaural directional verbiage (e.g. Left and Right or
        /// Right and Left), even if only one side is active.  The extension method will still prepend
        /// the pretty-print string if it is provided and the value of <see cref="SideString.ShowPrefixAlways"/>
        /// is true.
        /// </summary>
        Binaural,

        /// <summary>
        /// Emphasize the binaural instruction as a single grouping (e.g. Both Sides)
        /// </summary>
        Both,

        /// <summary>
        /// Emphasize the binaural instruction as a multiple groupings (e.g. Left and Right or Right and Left)
        /// </summary>
        RightAndLeft,

        // 105 Toast: the compatibility dialog's wording option
        IsOrAre = 4,
        // 096 FrequencyTranslation: the plural wording option
        Plural = 5,

        // members the application main part (042) uses
        IncludePluralSuffix = 6,

        // 096 SelfCheck: the error message's wording option
        ObscureGrammar = 7,
        // 096 AcousticOptions and AutoFit wording options
        Singular = 8,
        AllowSinglePlural = 9,
        RequireMultiplePluralForm = 10,
    }
}
