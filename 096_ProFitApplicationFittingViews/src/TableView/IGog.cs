/*
 * A collapsible gog that reports how many groups it holds.
 */
using System.ComponentModel;

namespace ProFit.Application.FittingViews.TableView
{
    public interface  IGog : INotifyPropertyChanged
    {
        int GroupCount { get; }
        bool Collapsed { get; }
    }
}
