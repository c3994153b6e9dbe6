namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar
{
    /// <summary>
    /// The type of uncomfortable levels available from the virtual hearing aid.
    /// </summary>
    public enum UncomfortableLevelType
    {
        /// <summary>
        /// Kinds of uncomfortable levels; Normal is the default value.
        /// </summary>
        Normal,

        Measured,

        Predicted,

        // 042 Commands/Directors: names the commands and directors use
        DSLIOv5 = 3,
        NL2 = 4,
    }
}
