/*
 * Log attribute options: Append is 1 and FlushEachLine is 2, each a separate bit.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiLogAttribute
    {
        Append = 1,
        FlushEachLine = 2
    }
}
