namespace ProFit.Application.FittingLogicCore
{
    public enum HelpAccessMethod
    {
        F1,
        /// <summary>
        /// Order matters only if a caller stores the numeric value; appending keeps existing values
        /// stable.
        /// </summary>
        Button,
        Menu,
        Direct,

        // 042: the ways the main application's windows and help entry points name
        Normal,
        HelpType,
        TopLevelMenu,
    }
}
