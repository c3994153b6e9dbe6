/*
 * Class with no members; its constructor does nothing.
 */
namespace ProFit.DataTracking.DataTrackingObjects
{
    public class InstallerData
    {
        public InstallerData()
        {
        }
    }
}
