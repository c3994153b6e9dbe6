using Zenrovio.Shared.Framework.MVVM;
using System.ComponentModel;
using System.Windows.Input;

namespace ProFit.Application.Main.Commands
{
    /// <summary>
    /// Adds to a button command the state that decides whether a user callout is shown beside it.
    /// </summary>
    public interface IUserCalloutButtonCommand : IButtonCommand, ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates if the callout should be shown or not.
        /// </summary>
        bool ShowUserCallout { get;  }
    }
}
