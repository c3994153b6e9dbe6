using System.ComponentModel;

namespace ProFit.RemoteProgramming.Interfaces.Models
{
    /// <summary>
    /// A cloud model the cloud views show; the model manager holds the one shown now.
    /// </summary>
    public interface IBaseCloudModel : INotifyPropertyChanged
    {
    }
}
