/*
 * Install modes use negative sentinels from -3 up, with Default at 0.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiInstallMode
    {
        NoSourceResolution = -3,
        NoDetection = -2,
        Existing = -1,
        Default = 0,
    }
}
