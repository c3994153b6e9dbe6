/*
 * Package open flags passed as a uint; IgnoreMachineState is the only non-zero bit.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiOpenPackageFlags : uint
    {
        None = 0,
        IgnoreMachineState = 1
    }
}
