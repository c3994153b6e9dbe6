/*
 * One table row: it holds the frequency/value cells and group cells passed to the constructor,
 * plus two bindable properties, Hidden and HeaderLabel. Both properties are set through the base
 * class's SetProperty with their own names.
 */
using System.Collections.Generic;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.TableView
{
    public class InputLevel : PropertyChangedViewModel, IRow
    {
        /// <summary>
        /// Both sequences are stored as given and are not copied or enumerated here, so Cells and
        /// GroupCells show the caller's collections.
        /// </summary>
        public InputLevel(IEnumerable<IFrequencyAndValue> cells, IEnumerable<IGroupCellViewModel> groupcells)
        {
            Cells = cells;
            GroupCells = groupcells;
        }

        public IEnumerable<IFrequencyAndValue> Cells { get; }
        public IEnumerable<IGroupCellViewModel> GroupCells { get; }

        #region Hidden

        private bool _hidden;
        public bool Hidden
        {
            get { return _hidden; }
            set { SetProperty(ref _hidden, value, nameof(Hidden)); }
        }
        #endregion

        private string _headerLabel;
        public string HeaderLabel {
            get { return _headerLabel; }
            set { SetProperty(ref _headerLabel, value, nameof(HeaderLabel)); }
        }

    }
}
