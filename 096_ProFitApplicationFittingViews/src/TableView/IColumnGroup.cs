/*
 * A collapsible group of table columns that reports its column count.
 */
using System.ComponentModel;

namespace ProFit.Application.FittingViews.TableView
{
    public interface IColumnGroup: INotifyPropertyChanged
    {
        int ColumnCount { get; }
        bool Collapsed { get; }
    }
}
