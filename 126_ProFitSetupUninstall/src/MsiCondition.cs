/*
 * Four-way result of evaluating an installer condition, including None and Error.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiCondition
    {
        False = 0,
        True = 1,
        None = 2,
        Error = 3,
    }
}
