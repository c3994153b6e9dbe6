/*
 * Lets callers look up the size of the drive behind an install path.
 */
namespace ProFit.Setup.Interfaces
{
    public interface IDriveInfoProvider
    {
        long GetDriveSize(string installPath);
    }
}
