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
        Direct
    }
}
