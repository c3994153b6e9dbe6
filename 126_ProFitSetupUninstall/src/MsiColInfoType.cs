/*
 * Picks whether a column-info query returns column names (0) or column types (1).
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiColInfoType
    {
        Names = 0,
        Types = 1,
    }
}
