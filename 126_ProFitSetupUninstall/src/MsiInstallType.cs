/*
 * Install type, one of default, network image or single instance, numbered 0 to 2.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiInstallType
    {
        Default = 0,
        NetworkImage = 1,
        SingleInstance = 2,
    }
}
