/*
 * Splits the visible products into pages of tiles sized by the measured grid, builds one
 * ProductControlViewModel per product, and keeps a list of page buttons in step with the
 * selection. UpdateProducts slices InitialSelectionManager.VisibleProducts into ProductsPerPage
 * chunks, assigns Products (whose setter runs UpdateView), and rebuilds Pages. The view writes
 * GridHeight and GridWidth and then calls OnGridSizeChanged. The RowCount and VisibleColumnCount
 * getters set a flag when the capacity changes, and that flag makes OnGridSizeChanged rebuild the
 * products. A checked page button calls back into OnPageChecked, which updates SelectedIndex and
 * unchecks the other buttons, and Dispose detaches from the selection manager.
 */
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFit.ProductSelection;
using ProFit.ProductSelection.Data;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    public class ProductGridControlViewModel : Controls.General.WPF.ViewModelBase, IDisposable
    {
        #region Private Fields

        private ProductSelectionManager _productSelectionManager;

        private MasterViewModel _parentVM;

        private bool _showProductFamilyToolTip;

        /// <summary>
        /// The page number the built window starts at; UpdateProducts skips (_firstPageIndex + i) *
        /// ProductsPerPage products to fill page i.
        /// </summary>
        private int _firstPageIndex;

        /// <summary>
        /// Upper bound in RowCount, where the lower bound is 3, so any positive grid height yields
        /// 3 or 4 rows.
        /// </summary>
        private static readonly int _maxRowsPerPage = 4; // Exposing the control to be expanded and contracted.
        public static readonly int MaxNumberOfPagesAllowed = 1; // This is normally 3.  Setting to 1 to eliminate paging in UI.

        /// <summary>
        /// Each column needs 190 + 20 = 210 pixels and each row 170 + 20 = 190 pixels, as used by
        /// VisibleColumnCount and RowCount.
        /// </summary>
        public static readonly int ProductControlWidth = 190;
        public static readonly int ProductControlHeight = 170;
        public static readonly int ProductControlMargin = 20;

        /// <summary>
        /// Left grid margin that PageWidth subtracts from GridWidth and GridMargin applies on the
        /// left.
        /// </summary>
        public static readonly int ProductGridMarginValue = 30;

        /// <summary>
        /// Check if columns or rows have changed.
        /// </summary>
        private bool _numberOfVisibleProductsChanged;

        /// <summary>
        /// Last RowCount value returned; a different value from the getter sets
        /// _numberOfVisibleProductsChanged.
        /// </summary>
        private int _previousRowCount;

        /// <summary>
        /// Last VisibleColumnCount value returned, compared the same way as _previousRowCount.
        /// </summary>
        private int _previousColCount;

        private int _selectedIndex;

        private int _previousIndex;

        private bool _pageChanged;

        #endregion Private Fields

        #region Observable properties

        private ObservableCollection<ObservableCollection<ProductControlViewModel>> _products;


        #endregion Observable properties

        public ProductInitialSelectionManager InitialSelectionManager { get; private set; }

        public ProductGridControlViewModel(ProductInitialSelectionManager initialSelectionManager
                          , ProductSelectionManager manager
                          , MasterViewModel parent) : base()
        {
            
            InitialSelectionManager = initialSelectionManager;
            InitialSelectionManager.PropertyChanged += InitialSelectionManager_PropertyChanged;

            _productSelectionManager = manager;
            _parentVM = parent;
            // An absent or unparsable setting is taken as false.
            _showProductFamilyToolTip = AppConfigSettings.GetAppSettingBool("ShowProductFamilyToolTipForSimulate") ?? false;

            PreviousCommand = new DelegateCommand(ExecutePrevious, CanExecutePrevious);
            NextCommand = new DelegateCommand(ExecuteNext, CanExecuteNext);

            // The grid has not been measured yet, so GridHeight 0 gives RowCount 1, GridWidth 0
            // gives 0 columns, and ProductsPerPage becomes max(1,0)=1 until a resize happens.
            UpdateProducts();
        }

        /// <summary>
        /// Any property change on the manager rebuilds from page 0 and then makes the first page
        /// the only checked one.
        /// </summary>
        private void InitialSelectionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateProducts();
            if (Pages is not null && Pages.Count > 1)
            {
                for (int i = 1; i < Pages.Count; i++)
                {
                    Pages[i].IsChecked = false;
                }
                Pages.First().IsChecked = true;
            }
        }

        public void UpdateProducts(int pageNumber = 0)
        {
            _firstPageIndex = pageNumber;
            var products = new ObservableCollection<ObservableCollection<ProductControlViewModel>>();
            // Example: 25 visible products at 12 per page gives ceil(25/12)=3 pages, and the next
            // line caps that at MaxNumberOfPagesAllowed.
            int visiblePageCount = (int)Math.Ceiling((double) InitialSelectionManager.VisibleProducts.Count() / (double) ProductsPerPage);
            int pageCount = Math.Min(MaxNumberOfPagesAllowed, visiblePageCount);

            for (int i = 0; i < pageCount; i++)
            {
                ObservableCollection<ProductControlViewModel> page = new ObservableCollection<ProductControlViewModel>();

                foreach(var config in InitialSelectionManager.VisibleProducts.Skip((_firstPageIndex + i) * ProductsPerPage).Take(ProductsPerPage))
                {
                    page.Add(new ProductControlViewModel(InitialSelectionManager, _productSelectionManager, config, _parentVM, _showProductFamilyToolTip));
                }
                products.Add(page);
            }

            // The setter runs UpdateView only when the collection reference changes; a new
            // collection is built on every call, so that check passes each time.
            Products = products;
            OnPropertyChanged(() => Products);
            UpdatePages();

            // warm up the child controls on another thread
            foreach (var page in Products)
            {
                foreach (var ctrl in page)
                {
                    ctrl.LoadAsync();
                }
            }
        }

        private void UpdatePagesAsync()
        {
            Task task = new Task(() => UpdatePages());
            task.Start();
        }

        public bool IsFavoritesChecked { get { return InitialSelectionManager.IsFavoritesChecked(); } }

        public int AllProductCount { get { return InitialSelectionManager.VisibleProductCount; } }

        private void UpdatePages()
        {
            if (Products == null)
            {
                return;
            }
            // Fewer than 2 rows, which happens only when GridHeight is 0 or less, forces one page;
            // otherwise this counts the pages from _firstPageIndex onward, e.g. 25 products at 12
            // per page from index 0 gives 3.
            int maxPageCount = RowCount < 2 ? 1 : (int)Math.Ceiling((double)AllProductCount / (double)ProductsPerPage) - _firstPageIndex;
            int pageCount = Math.Min(MaxNumberOfPagesAllowed, maxPageCount);
            // The checked page number is read before Pages is replaced, so a rebuild keeps the
            // selection when that page still exists and otherwise falls back to the first page.
            SimulateProductsPage page = Pages == null ? null : Pages.FirstOrDefault(p => p.IsChecked);
            int selectedPageNumber = page == null ? 0 : page.PageNumber;
            Pages = new List<SimulateProductsPage>();
            foreach (int i in Enumerable.Range(_firstPageIndex, pageCount))
            {
                Pages.Add(new SimulateProductsPage(i, (i + 1).ToString(CultureInfo.InvariantCulture), OnPageChecked));
            }

            SimulateProductsPage checkedPage = Pages.FirstOrDefault(p => p.PageNumber == selectedPageNumber);
            if (checkedPage != null)
            {
                // Setting IsChecked runs OnPageChecked through the page's callback, which updates
                // SelectedIndex.
                checkedPage.IsChecked = true;
            }
            else if (Pages.Count > 0)
            {
                Pages.First().IsChecked = true;
            }

            OnPropertyChanged(() => Pages);
            OnPropertyChanged(() => ShowPrevious);
            OnPropertyChanged(() => ShowNext);
            OnPropertyChanged(() => ShowResultsText);
            OnPropertyChanged(() => IsFavoritesChecked);
        }

        private void OnPageChecked(int pageIndex)
        {
            SelectedIndex = pageIndex;

            // SetUnchecked is needed because the IsChecked setter only reacts to a change from
            // false to true.
            foreach (SimulateProductsPage page in Pages.Where(a => a.PageNumber != pageIndex))
            {
                page.SetUnchecked();
            }
            OnPropertyChanged(() => ShowResultsText);
        }

        public void IncrementPage(bool decrement = false)
        {
            int page = Pages.First(p => p.IsChecked).PageNumber;
            int newPage = page;
            // The modulo gives the page's position inside the built window; with
            // MaxNumberOfPagesAllowed at 1 every page is at position 0, so a decrement leaves the
            // page unchanged and an increment needs more than one entry in Pages.
            if (decrement && (page % MaxNumberOfPagesAllowed) > 0)
                --newPage;
            if (!decrement && (page % MaxNumberOfPagesAllowed) < Pages.Count - 1)
                ++newPage;
            if (newPage != page)
               Pages.First(p => p.PageNumber == newPage).IsChecked = true;
        }

        public bool ShowPrevious
        {
            // Both buttons use the same test, so they show or hide together whenever either
            // direction is possible.
            get { return CanExecutePrevious(null) || CanExecuteNext(null); }
        }

        public bool ShowNext
        {
            get { return CanExecutePrevious(null) || CanExecuteNext(null); }
        }

        private void ExecutePrevious(object parameter)
        {
            // Moves the window back by its size without going below page 0, then rebuilds from
            // there.
            _firstPageIndex = Math.Max(0, _firstPageIndex - MaxNumberOfPagesAllowed);
            UpdateProducts(_firstPageIndex);
        }

        private bool CanExecutePrevious(object param)
        {
            SimulateProductsPage page = Pages == null ? null : Pages.FirstOrDefault();

            // Going back is possible only when the first listed page is not page 0.
            return page != null && page.PageNumber != 0;
        }

        private void ExecuteNext(object parameter)
        {
            int maxPageCount = (int)Math.Ceiling((double)AllProductCount / (double)ProductsPerPage);
            // Example: 25 products at 12 per page gives 3 pages, so from index 0 the new start is
            // min(2, 0+1)=1.
            _firstPageIndex = Math.Min(maxPageCount - 1, _firstPageIndex + MaxNumberOfPagesAllowed);
            UpdateProducts(_firstPageIndex);
        }

        private bool CanExecuteNext(object param)
        {
            SimulateProductsPage page = Pages == null ? null : Pages.LastOrDefault();
            if (page == null || Products == null)
            {
                return false;
            }
            // With a single row, which means an unmeasured grid, Next is never enabled.
            int maxPageCount = RowCount < 2 ? 1 : (int)Math.Ceiling((double)AllProductCount / (double)ProductsPerPage);

            return page.PageNumber < maxPageCount - 1;
        }

        public string ShowResultsText
        {
            get
            {
                if (Products == null || Products.Count == 0 || Pages == null || Pages.Count == 0)
                {
                    return string.Empty;
                }

                // Pages holds absolute page numbers, so the modulo maps the checked number onto an
                // index into the built Products window.
                int selectedIndex = Pages.First(p => p.IsChecked).PageNumber;
                // A page with just one tile uses the no-results message format instead of the
                // range format.
                bool hasProducts = Products[selectedIndex % MaxNumberOfPagesAllowed].Count > 1;

                int currentIndex = selectedIndex * ProductsPerPage;
                // Example: page 1 at 12 per page with 25 products gives currentIndex 12 and count
                // min(12,13)=12, so the range is 13 to 24 of 25; page 2 gives 25 to 25.
                int count = Math.Min(ProductsPerPage, AllProductCount - currentIndex);

                return hasProducts ?
                    string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.SimulateProducts_ResultsMessage), (currentIndex + 1).ToString(CultureInfo.CurrentCulture), (currentIndex + count).ToString(CultureInfo.CurrentCulture), AllProductCount.ToString(CultureInfo.CurrentCulture)) :
                    string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.SimulateProducts_NoResultsMessage), (currentIndex + 1).ToString(CultureInfo.CurrentCulture), AllProductCount.ToString(CultureInfo.CurrentCulture));
            }
        }

        #region Window Resize Properties

        public int GridHeight { get; set; } // Becomes the rowCount;
        public int GridWidth { get; set; }  // Becomes the columnCount;

        /// <summary>
        /// Never below 1, even when GridWidth is smaller than the 30-pixel grid margin.
        /// </summary>
        public int PageWidth { get { return Math.Max(1, GridWidth - ProductGridMarginValue); } }

        /// <summary>
        /// The resize method will trigger from either the MasterView or from the Grid itself. <br></br>
        /// - Must call from the MasterView to calculate and display Previous/Next buttons as the Grid height changes.<br></br>
        /// - Must call from the ProductGridControl.Grid_SizeChanged event handler as we are not bound to the Grid dimensions.<br></br>
        /// </summary>
        public void OnGridSizeChanged()
        {
            UpdateView();

            // The flag is set as a side effect of UpdatePages in UpdateView reading RowCount and
            // ProductsPerPage, so a changed capacity shows up here in the same call.
            if (_numberOfVisibleProductsChanged)
            {
                UpdateProducts();
                _numberOfVisibleProductsChanged = false;
            }
        }

        private void UpdateView()
        {
            OnPropertyChanged(() => RowCount);
            OnPropertyChanged(() => ColumnCount);
            OnPropertyChanged(() => CollectionWidth);
            OnPropertyChanged(() => VisibleColumnCount);
            OnPropertyChanged(() => PageWidth);

            NextCommand.FireCanExecuteChanged();
            PreviousCommand.FireCanExecuteChanged();

            // If rebuilding the page list throws, the products are rebuilt from page 0 instead.
            try
            {
                UpdatePages();
            }
            catch
            {
                UpdateProducts();
            }
        }

        public int RowCount
        {
            get
            {
                // Examples: height 800 gives 800/190=4, so 4 rows; height 400 gives 2, raised to
                // the minimum of 3; height 0 or less gives 1.
                int current = GridHeight <= 0 ? 1 : Math.Max(Math.Min(GridHeight / (ProductControlHeight + ProductControlMargin), _maxRowsPerPage), 3);
                if (_previousRowCount != current)
                {
                    // Reading this getter has a side effect: OnGridSizeChanged uses the flag set
                    // here to decide whether to rebuild the products.
                    _numberOfVisibleProductsChanged = true;
                    _previousRowCount = current;
                }
                return current;
            }
        }

        public int ColumnCount
        {
            get
            {
                // The number of columns needed to lay out the built pages across RowCount rows,
                // rounded up.
                return Products != null
                    ? (int)Math.Ceiling((double) Products.Count / (double) RowCount)
                    : 1;
            }
        }

        public int VisibleColumnCount
        {
            get
            {
                // Example: width 1000 gives 1000/210=4 columns, so with 4 rows ProductsPerPage is
                // 16.
                int current = GridWidth / (ProductControlWidth + ProductControlMargin);
                if (_previousColCount != current)
                {
                    _numberOfVisibleProductsChanged = true;
                    _previousColCount = current;
                }
                return current;
            }
        }

        public double CollectionWidth { get { return Double.MaxValue; } }

        public Action UpdateGrid { get; set; }

        #endregion Window Resize Properties

        #region Public Properties

        /// <summary>
        /// Kept at 1 or more so the page-count divisions elsewhere never divide by zero, even when
        /// VisibleColumnCount is 0.
        /// </summary>
        public int ProductsPerPage {  get { return Math.Max(1, RowCount * VisibleColumnCount); } }

        public List<SimulateProductsPage> Pages { get; set; }

        public Thickness GridMargin { get { return new Thickness(ProductGridMarginValue, 0.0, 0.0, 0.0); } }

        public int GridMarginValue { get { return (int)GridMargin.Left; } }

        public int SelectedIndex { 
            get { return _selectedIndex; }
            set { 
                // The old index is stored directly rather than through the PreviousIndex setter,
                // and both properties are raised explicitly afterwards.
                _previousIndex = _selectedIndex;
                _selectedIndex = value;
                OnPropertyChanged(() => PreviousIndex);
                OnPropertyChanged(() => SelectedIndex);

                NextCommand.FireCanExecuteChanged();
                PreviousCommand.FireCanExecuteChanged();

                // The true-then-false pulse gives PageChanged listeners a change on every
                // selection, including reselecting the same page, and leaves the value at false.
                this.PageChanged = true;
                this.PageChanged = false ;
            }
        }

        public int PreviousIndex {
            get { return _previousIndex; }
            set
            {
                SetProperty(ref _previousIndex, value, () => PreviousIndex);
            }

        }

        public bool PageChanged {
            get { return _pageChanged; }
            set
            {
                SetProperty(ref _pageChanged, value, () => PageChanged);
            }

        }

        public ObservableCollection<ObservableCollection<ProductControlViewModel>> Products
        {
            get { return _products; }
            set
            {
                // UpdateView runs only when SetProperty reports a changed value.
                if (SetProperty(ref _products, value, () => Products))
                {
                    UpdateView();
                }
            }
        }
        #endregion Public Properties

        #region Commands

        /// <summary>
        /// Command to navigate to the previous page
        /// </summary>
        public DelegateCommand PreviousCommand { get; }

        /// <summary>
        /// Command to navigate to the next page
        /// </summary>
        public DelegateCommand NextCommand { get; }

        #endregion Commands

        public void Dispose()
        {
            // Detaching stops changes on the manager from rebuilding this view model after
            // disposal.
            InitialSelectionManager.PropertyChanged -= InitialSelectionManager_PropertyChanged;
        }
    }
}
