using System.ComponentModel;

namespace ProFit.Application.FittingViews.TableView
{
    /// <summary>
    /// One column of the table control (a channel's header); TableControl maps each to its grid and header element.
    /// </summary>
    public interface IColumn : INotifyPropertyChanged
    {
    }
}
