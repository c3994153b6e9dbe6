/*
 * Install level bounds: Default is 0, Minimum is 1 and Maximum is 65535.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiInstallLevel
    {
        Default = 0,
        Minimum = 1,
        Maximum = 65535
    }
}
