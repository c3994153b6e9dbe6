using System.ComponentModel;

namespace ProFit.RemoteProgramming.Interfaces.Models
{
    /// <summary>
    /// A model of the cloud views: its views follow its property changes.
    /// </summary>
    public interface IBaseCloudModel : INotifyPropertyChanged
    {
    }
}
