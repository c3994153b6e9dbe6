/*
 * Advertisement options passed as a uint, where None is 0 and Instance is 1.
 */
namespace ProFit.Setup.Uninstall
{
    internal enum MsiAdvertismentOptions : uint
    {
        None = 0,
        Instance = 1,
    }
}
