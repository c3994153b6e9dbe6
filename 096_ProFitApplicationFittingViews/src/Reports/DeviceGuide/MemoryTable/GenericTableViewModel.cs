using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable
{
    /// <summary>
    /// View model used for displaying the memory table in the Device Guide.
    /// </summary>
    public class GenericTableViewModel : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel
    {
        #region Fields
        /// <summary>
        /// May be null, as in the designer instance; column factories then receive null.
        /// </summary>
        private readonly IReadOnlyPair<IFittingInstrument> _instruments;
        private readonly IEnumerable<GenericTableColumnFactory> _columnFactories;
        private IEnumerable<DeviceGuideGenericTableColumn> _columns;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instruments">A pair of instruments.</param>
        /// <param name="columnFactories">A list of column factories.</param>
        public GenericTableViewModel(IReadOnlyPair<IFittingInstrument> instruments, IEnumerable<GenericTableColumnFactory> columnFactories)
        {
            _instruments = instruments;
            _columnFactories = columnFactories;
        }
        /// <summary>
        /// Refreshes the columns.
        /// </summary>
        public void RefreshColumns()
        {
            // Materialized with ToList so each factory runs once per refresh and not on every
            // enumeration.
            this.Columns = _columnFactories.Select(columnFactory => columnFactory.Create(_instruments)).ToList();
        }
        
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a list of generic table columns.
        /// </summary>
        public virtual IEnumerable<DeviceGuideGenericTableColumn> Columns
        {
            get
            {
                // Columns are built lazily on first read; RefreshColumns forces a rebuild
                // afterwards.
                if(_columns == null)
                {
                    RefreshColumns();
                }

                return _columns;
            }
            private set
            {
                _columns = value;
                OnPropertyChanged(nameof(Columns));
                // Also raised for AnyColumnHasSideSpecified because it is derived from Columns.
                OnPropertyChanged(nameof(AnyColumnHasSideSpecified));
            }
        }

        /// <summary>
        /// Gets a value that determines if any column has a side specified..
        /// </summary>
        public bool AnyColumnHasSideSpecified
        {
            get
            {
                // True when at least one sub-column has a side, which means the table needs a side
                // header row.
                return this.Columns.Any(column => column.SubColumns.Any(subColumn => subColumn.Side != null));
            }
        }

        /// <summary>
        /// Gets a value that determines if there are columns greater than five.
        /// </summary>
        public bool AreThereMoreThanFiveColumns
        {
            get
            {
                // Counts sub-columns, not columns: two columns split into left and right give 4.
                int columnCount = 0;

                foreach (var column in Columns)
                {
                    columnCount = columnCount + column.SubColumns.Count();
                }

                return columnCount > 5;
            }
        }
        #endregion
    }
}
