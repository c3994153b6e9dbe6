/*
 * A table row that exposes its frequency cells, its group cells and whether it is hidden, with
 * change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ProFit.Application.FittingViews.TableView
{
    public interface IRow: INotifyPropertyChanged
    {
        IEnumerable<IFrequencyAndValue> Cells { get; }
        IEnumerable<IGroupCellViewModel> GroupCells { get; }
        bool Hidden { get; }
    }
}
