/*
 * Carries, with CurrentUserChanged, whether the user was dropped from the cloud, stored as the
 * constructor receives it.
 */
namespace ProFit.RemoteProgramming.Args
{
    public class CloudUserChangedEventArgs : EventArgs
    {
        public bool IsDroppedFromCloud { get; }

        public CloudUserChangedEventArgs(bool isDroppedFromCloud)
        {
            IsDroppedFromCloud = isDroppedFromCloud;
        }
    }
}
