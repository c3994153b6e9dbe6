/*
 * Database state, where Error is -1 and otherwise it is read (0) or write (1).
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiDbState
    {
        Error = -1,
        Read = 0,
        Write = 1,
    }
}
