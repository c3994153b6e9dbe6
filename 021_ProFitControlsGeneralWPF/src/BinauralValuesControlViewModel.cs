/*
 * View model for a row of binaural values. Items always starts with a side-indicator item at index
 * 0, and every item added after it is a compared value. Each change to the collection recomputes
 * the indicator's exists flags from the later items. A side's indicator therefore shows only when
 * at least one item has a value on that side.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public class BinauralValuesControlViewModel : INotifyPropertyChanged
    {
        #region Private Constants
        private const string EllipsesColumnName = "Ellipses";
        #endregion

        #region Public events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public BinauralValuesControlViewModel(Brush rightSideIndicatorBrush = null, Brush leftSideIndicatorBrush = null,
            string rightSideIndicatorTemplateName = null, string leftSideIndicatorTemplateName = null)
        {
            RightSideIndicatorBrush = rightSideIndicatorBrush;
            LeftSideIndicatorBrush = leftSideIndicatorBrush;
            Items = new ObservableCollection<BinauralValuesControlItem>
            {
                new BinauralValuesControlItem
                {
                    // The placeholder values 1 and 2 are non-null, so both indicator sides count
                    // as existing until the first collection change sets overrides.
                    ColumnName = EllipsesColumnName,
                    RightValue = 1, 
                    LeftValue = 2,
                    RightTemplateName = rightSideIndicatorTemplateName ?? "RightEllipseTemplate",
                    LeftTemplateName = leftSideIndicatorTemplateName ?? "LeftEllipseTemplate",
                    TemplateDataContext = this,
                    IsSideIndicator = true
                }
            };

            ScopeSharedSizeGroup = true;

            // The handler is subscribed after the initializer, so adding the seed item does not
            // run it.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Index 0 must stay the indicator item. If it is removed, the handler writes overrides
        /// onto a value item, or throws once the collection is empty.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Inform the ellipsis on when to display based on how many items to compare.
            Items[0].RightValueExists = Items.Skip(1).Any(item => item.RightValueExists);
            Items[0].LeftValueExists = Items.Skip(1).Any(item => item.LeftValueExists);
        }

        #endregion

        #region Public Properties

        public bool AlwaysShowSideIndicators { get; set; }

        public object RightSideIndicatorBrush { get; }

        public object LeftSideIndicatorBrush { get; }

        public ObservableCollection<BinauralValuesControlItem> Items { get; }

        public bool ScopeSharedSizeGroup { get; set; }

        public string RowName { get; set; }

        #endregion

        #region Private Methods

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
