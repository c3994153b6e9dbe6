/*
 * Picks which features a cost query covers: itself, children, parents, or reserved.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiCostTree
    {
        SelfOnly = 0,
        Children = 1,
        Parents = 2,
        Reserved = 3,
    }
}
