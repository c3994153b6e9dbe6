/*
 * Exposes the remote session status, letting listeners follow its changes through
 * INotifyPropertyChanged.
 */
using ProFit.RemoteProgramming.Enums;
using System.ComponentModel;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudRemoteSessionStatusProvider : INotifyPropertyChanged
    {
        CloudRemoteSessionStatus RemoteSessionStatus { get; }
    }
}
