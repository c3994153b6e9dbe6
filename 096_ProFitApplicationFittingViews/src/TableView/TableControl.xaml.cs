/*
 * Builds a nested WPF grid layout of gogs, column groups, columns and rows from four bound
 * sequences, and places an up/down adorner around the currently selected cells. When Gogs changes,
 * ResetUI unsubscribes and clears everything. The flat Columns and Groups sequences are then
 * sliced in order by each owner's ColumnCount and GroupCount, grids are created top-down, cells
 * are filled row by row, and star widths are assigned. The dictionary fields map each model object
 * to the grids, headers and definitions built for it, so the Hidden and Collapsed handlers can
 * toggle visibility and animate sizes without a rebuild. After loads, resizes, selection changes
 * and finished animations, the selected cells' bounding box is recomputed and the adorner is moved
 * over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.FittingViews.TableView.Interfaces;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System.Windows.Shapes;
using ProFit.Application.FittingViews.General;

namespace ProFit.Application.FittingViews.TableView
{
    /// <summary>
    /// Interaction logic for TableControl.xaml
    /// </summary>
    public partial class TableControl : UserControl
    {
        #region FIELDS

        /// <summary>
        /// One brush shared by the outer border, the dividers between gogs and the line at each
        /// row's top edge. It is looked up once here. The `as` cast leaves it null if the resource
        /// is not a SolidColorBrush, and those borders then draw nothing.
        /// </summary>
        private readonly SolidColorBrush _neutral30Brush;

        /// <summary>
        /// Each gog's grid sits in its own column of _colHeadersAndBodyGrid. ResetUI also uses
        /// these keys to find the gogs whose PropertyChanged must be unsubscribed.
        /// </summary>
        private Dictionary<IGog, Grid> _gogToGridMap;
        /// <summary>
        /// The groups that AddGroupsToGogs assigned to each gog, in the order they appear in
        /// Groups.
        /// </summary>
        private Dictionary<IGog, List<IColumnGroup>> _gogToGroupMap;
        /// <summary>
        /// Outer column definition per gog. CalcGogWidths supplies its star width, both at build
        /// time and when a gog's Collapsed changes.
        /// </summary>
        private Dictionary<IGog, ColumnDefinition> _gogToColumnDefinitionMap;

        /// <summary>
        /// Grid in row 1 of the owning gog grid. Row 0 holds the column headers and the group
        /// header, row 1 holds the column grids and the group-cells grid.
        /// </summary>
        private Dictionary<IColumnGroup, Grid> _groupToGridMap;
        /// <summary>
        /// Grid spanning all of a group's columns. It holds one group cell per table row and is
        /// visible only while the group is collapsed.
        /// </summary>
        private Dictionary<IColumnGroup, Grid> _groupToGroupCellsGridMap;
        /// <summary>
        /// Group header. It is kept visible exactly when the group-cells grid is visible, so it too
        /// shows only while the group is collapsed.
        /// </summary>
        private Dictionary<IColumnGroup, FrameworkElement> _groupToHeaderElementMap;
        /// <summary>
        /// Columns sliced for each group by AddColumnsToColumnGroups. Width calculations and cell
        /// placement both read these lists rather than group.ColumnCount.
        /// </summary>
        private Dictionary<IColumnGroup, List<IColumn>> _groupToColsMap;
        /// <summary>
        /// Cached Collapsed value per group. CalcColumnGroupWidths reads this cache, so
        /// OnColumnGroupCollapsedChanged must update it before recalculating widths.
        /// </summary>
        private Dictionary<IColumnGroup, bool> _groupToCollapsedMap;
        /// <summary>
        /// Column definition of each group inside its gog grid. Its star weight comes from
        /// CalcColumnGroupWidths and is only compared against the other groups in the same gog
        /// grid.
        /// </summary>
        private Dictionary<IColumnGroup, ColumnDefinition> _groupToColumnDefinitionMap;

        /// <summary>
        /// Per-column grid holding that column's cells and row separators. It is collapsed while
        /// the owning group is collapsed.
        /// </summary>
        private Dictionary<IColumn, Grid> _colToGridMap;
        /// <summary>
        /// Column header element. Its visibility is kept equal to the column grid's, so headers and
        /// cells hide together.
        /// </summary>
        private Dictionary<IColumn, FrameworkElement> _colToHeaderElementMap;

        /// <summary>
        /// Last seen Hidden value per row. OnRowHiddenChanged compares against it so a
        /// PropertyChanged that leaves Hidden unchanged starts no animation.
        /// </summary>
        private Dictionary<IRow, bool> _rowToHiddenMap;
        /// <summary>
        /// Every RowDefinition created for one table row, spread across the group-cells grids and
        /// the column grids. Hiding a row animates all of them together so the row's heights stay
        /// aligned across the grids.
        /// </summary>
        private Dictionary<IRow, List<RowDefinition>> _rowToRowDefinitionsMap;

        /// <summary>
        /// Adorner hosting the up/down control. It is created lazily the first time a visible
        /// selection exists, and it is removed and nulled on Unload so the next load creates a
        /// fresh one.
        /// </summary>
        private UIElementAdorner<UpDownControl> _upDownAdorner;
        /// <summary>
        /// Scrollbar thumb currently under the middle rectangle. While this is non-null, the
        /// rectangle's hit testing is switched off so the thumb can be grabbed.
        /// </summary>
        private Thumb _trackedScrollThumb;

        #endregion //FIELDS

        #region CONSTRUCTOR

        /// <summary>
        /// The default styles come from this control's XAML resources and are stored as local
        /// values. Any style assigned later from outside replaces them. Loaded and Unloaded are
        /// attached for the lifetime of the control, while KeyDown is attached only while loaded.
        /// </summary>
        public TableControl()
        {
            InitializeComponent();

            // A key that is missing from Resources yields null here, which leaves that style unset
            // rather than throwing.
            GogHeaderStyle = (Style)Resources["_defaultGogHeaderStyle"];
            ColumnHeaderStyle = (Style)Resources["_defaultColumnHeaderStyle"];
            GroupHeaderStyle = (Style)Resources["_defaultGroupHeaderStyle"];
            RowHeaderStyle = (Style)Resources["_defaultRowHeaderStyle"];
            CellStyle = (Style)Resources["_defaultCellStyle"];
            GroupCellStyle = (Style)Resources["_defaultGroupCellStyle"];

            // FindResource searches up the element tree and the application resources, unlike the
            // Resources indexer used above.
            _neutral30Brush = FindResource("neutral30Brush") as SolidColorBrush;

            Loaded += TableControl_Loaded;
            Unloaded += TableControl_Unloaded;
        }

        /// <summary>
        /// KeyDown is added on each Loaded and removed on each Unloaded, so a control that is
        /// unloaded and reloaded keeps exactly one subscription.
        /// </summary>
        private void TableControl_Loaded(object sender, RoutedEventArgs e)
        {
            KeyDown += TableControl_KeyDown;
            // The adorner is placed through the dispatcher because transforms and ActualWidth are
            // not yet valid when Loaded fires.
            CalculateOutermostSelectedElementEdgesOnDelay();
        }

        private void TableControl_Unloaded(object sender, RoutedEventArgs e)
        {
            KeyDown -= TableControl_KeyDown;
            if (_upDownAdorner != null)
            {
                // The adorner lives inside the layer it was added to, so searching from the
                // adorner finds that layer. The `?.` covers an adorner whose Add was skipped for
                // lack of a layer.
                var adornerLayer = AdornerLayer.GetAdornerLayer(_upDownAdorner);
                adornerLayer?.Remove(_upDownAdorner);
                _upDownAdorner = null;
            }
        }

        /// <summary>
        /// Handles Tab, Right and Left, and is attached both to this control and to the up/down
        /// control so the keys work wherever focus sits. Shift is accepted only with Tab. For
        /// example, Shift+Right returns without setting Handled, while Shift+Tab asks for the
        /// previous adjustment.
        /// </summary>
        private void TableControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Right && e.Key != Key.Left) return; // Modifier key may have been pressed

            var shiftDown = false;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                shiftDown = true;
                if (e.Key != Key.Tab) return; // Modifier was wrong
            }

            var handled = false;
            if (e.Key == Key.Right || (e.Key == Key.Tab && !shiftDown))
            {
                // Right or plain Tab asks for the next adjustment. With no manager bound the
                // result is false, so Tab keeps its normal focus-moving behaviour.
                handled = TableKeyboardInputManager?.TrySelectNextAdjustmentOnKeyboardInput(true) ?? false;
            }
            else if (e.Key == Key.Left || (e.Key == Key.Tab && shiftDown))
            {
                handled = TableKeyboardInputManager?.TrySelectNextAdjustmentOnKeyboardInput(false) ?? false;
            }

            // The key is marked handled only when the manager reports that it moved the selection,
            // so other keys still route normally.
            e.Handled = handled;
        }

        /// <summary>
        /// A resize moves every cell, so the adorner bounds are recomputed at once rather than
        /// queued.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            CalculateOutermostSelectedElementEdges();
            base.OnRenderSizeChanged(sizeInfo);
        }

        #endregion //CONSTRUCTOR

        #region DEPENDENCY_PROPERTIES

        // RowHeaderWidth
        public static readonly DependencyProperty RowHeaderWidthProperty =
            DependencyProperty.Register("RowHeaderWidth", typeof(double), typeof(TableControl), new FrameworkPropertyMetadata((double)80));
        /// <summary>
        /// Default of 80.
        /// </summary>
        public double RowHeaderWidth
        {
            get { return (double)GetValue(RowHeaderWidthProperty); }
            set { SetValue(RowHeaderWidthProperty, value); }
        }

        // ColumnHeaderHeight
        public static readonly DependencyProperty ColumnHeaderHeightProperty =
            DependencyProperty.Register("ColumnHeaderHeight", typeof(double), typeof(TableControl), new FrameworkPropertyMetadata((double)25));
        /// <summary>
        /// Default of 25. Used as the fixed height of each group grid's header row. There is no
        /// change callback, so a new value applies only at the next rebuild.
        /// </summary>
        public double ColumnHeaderHeight
        {
            get { return (double)GetValue(ColumnHeaderHeightProperty); }
            set { SetValue(ColumnHeaderHeightProperty, value); }
        }

        // GogHeaderHeight
        public static readonly DependencyProperty GogHeaderHeightProperty =
            DependencyProperty.Register("GogHeaderHeight", typeof(double), typeof(TableControl), new FrameworkPropertyMetadata((double)25));
        /// <summary>
        /// Default of 25. Sets the header row of each gog grid and the top row of the outer border
        /// grid, so the border begins below the gog headers. Like the other sizes, it is read only
        /// during a rebuild.
        /// </summary>
        public double GogHeaderHeight
        {
            get { return (double)GetValue(GogHeaderHeightProperty); }
            set { SetValue(GogHeaderHeightProperty, value); }
        }

        // CellStyle
        public static readonly DependencyProperty CellStyleProperty =
            DependencyProperty.Register("CellStyle", typeof(Style), typeof(TableControl));
        /// <summary>
        /// Applied to the ContentControl created for each ordinary cell. It is read only while the
        /// cells are built.
        /// </summary>
        public Style CellStyle
        {
            get { return (Style)GetValue(CellStyleProperty); }
            set { SetValue(CellStyleProperty, value); }
        }

        // GroupCellStyle
        public static readonly DependencyProperty GroupCellStyleProperty =
            DependencyProperty.Register("GroupCellStyle", typeof(Style), typeof(TableControl));
        /// <summary>
        /// Applied to the ContentControl created for each group cell, which is shown only while its
        /// group is collapsed.
        /// </summary>
        public Style GroupCellStyle
        {
            get { return (Style)GetValue(GroupCellStyleProperty); }
            set { SetValue(GroupCellStyleProperty, value); }
        }

        // ColumnHeaderStyle
        public static readonly DependencyProperty ColumnHeaderStyleProperty =
            DependencyProperty.Register("ColumnHeaderStyle", typeof(Style), typeof(TableControl));
        public Style ColumnHeaderStyle
        {
            get { return (Style)GetValue(ColumnHeaderStyleProperty); }
            set { SetValue(ColumnHeaderStyleProperty, value); }
        }

        // GogHeaderStyle
        public static readonly DependencyProperty GogHeaderStyleProperty =
            DependencyProperty.Register("GogHeaderStyle", typeof(Style), typeof(TableControl));
        public Style GogHeaderStyle
        {
            get { return (Style)GetValue(GogHeaderStyleProperty); }
            set { SetValue(GogHeaderStyleProperty, value); }
        }

        // GroupHeaderStyle
        public static readonly DependencyProperty GroupHeaderStyleProperty =
            DependencyProperty.Register("GroupHeaderStyle", typeof(Style), typeof(TableControl));
        public Style GroupHeaderStyle
        {
            get { return (Style)GetValue(GroupHeaderStyleProperty); }
            set { SetValue(GroupHeaderStyleProperty, value); }
        }

        // RowHeaderStyle
        public static readonly DependencyProperty RowHeaderStyleProperty =
            DependencyProperty.Register("RowHeaderStyle", typeof(Style), typeof(TableControl));
        public Style RowHeaderStyle
        {
            get { return (Style)GetValue(RowHeaderStyleProperty); }
            set { SetValue(RowHeaderStyleProperty, value); }
        }

        // BorderCornerRadius
        public static readonly DependencyProperty BorderCornerRadiusProperty =
            DependencyProperty.Register("BorderCornerRadius", typeof(CornerRadius), typeof(TableControl), new FrameworkPropertyMetadata(new CornerRadius(4, 0, 0, 4)));
        /// <summary>
        /// Default rounds the two left corners by 4 and leaves the right corners square. It is
        /// applied to the outer border at build time.
        /// </summary>
        public CornerRadius BorderCornerRadius
        {
            get { return (CornerRadius)GetValue(BorderCornerRadiusProperty); }
            set { SetValue(BorderCornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty TableKeyboardInputManagerProperty =
            DependencyProperty.Register(nameof(TableKeyboardInputManager), typeof(ITableKeyboardInputManager), typeof(TableControl));
        /// <summary>
        /// May be left unset. TableControl_KeyDown then treats every key as unhandled.
        /// </summary>
        public ITableKeyboardInputManager TableKeyboardInputManager
        {
            get { return (ITableKeyboardInputManager)GetValue(TableKeyboardInputManagerProperty); }
            set { SetValue(TableKeyboardInputManagerProperty, value); }
        }

        // Other side table control
        public static readonly DependencyProperty OtherSideTableControlProperty =
            DependencyProperty.Register(nameof(OtherSideTableControl), typeof(TableControl), typeof(TableControl));
        /// <summary>
        /// The partner table whose up/down control fades in and out together with this one's in
        /// AnimateUpDownControlOpacity.
        /// </summary>
        public TableControl OtherSideTableControl
        {
            get { return (TableControl)GetValue(OtherSideTableControlProperty); }
            set { SetValue(OtherSideTableControlProperty, value); }
        }

        // Rows
        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(IEnumerable<IRow>), typeof(TableControl));
        /// <summary>
        /// Has no change callback. Rows, Columns and Groups are read only when Gogs changes, so
        /// they must already hold their values by then, or the rebuild stops right after clearing.
        /// </summary>
        public IEnumerable<IRow> Rows
        {
            get { return (IEnumerable<IRow>)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        // Columns
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(IEnumerable<IColumn>), typeof(TableControl));
        public IEnumerable<IColumn> Columns
        {
            get { return (IEnumerable<IColumn>)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        // Groups
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups", typeof(IEnumerable<IColumnGroup>), typeof(TableControl));
        public IEnumerable<IColumnGroup> Groups
        {
            get { return (IEnumerable<IColumnGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        // Gogs
        public static readonly DependencyProperty GogsProperty =
            DependencyProperty.Register("Gogs", typeof(IEnumerable<IGog>), typeof(TableControl), new FrameworkPropertyMetadata(
                (o, e) =>
                {
                    var tableControl = (TableControl)o;
                    // Any change to Gogs, including a new collection instance, throws away and
                    // rebuilds the whole table.
                    tableControl.UpdateRowsAndColumns();
                }));
        public IEnumerable<IGog> Gogs
        {
            get { return (IEnumerable<IGog>)GetValue(GogsProperty); }
            set { SetValue(GogsProperty, value); }
        }

        public static readonly DependencyProperty SelectedCellsForUpDownButtonProperty =
            DependencyProperty.Register("SelectedCellsForUpDownButton", typeof(IEnumerable<object>), typeof(TableControl), new FrameworkPropertyMetadata(
                (o, e) =>
                {
                    var tableControl = (TableControl)o;
                    // Deferred to Loaded priority so cells that just became selected have been
                    // laid out before their bounds are measured.
                    tableControl.CalculateOutermostSelectedElementEdgesOnDelay();
                }));
        /// <summary>
        /// Items are matched by reference against each cell ContentControl's Content in
        /// GetCellElementFromDC.
        /// </summary>
        public IEnumerable<object> SelectedCellsForUpDownButton
        {
            get { return (IEnumerable<object>)GetValue(SelectedCellsForUpDownButtonProperty); }
            set { SetValue(SelectedCellsForUpDownButtonProperty, value); }
        }

        public static readonly DependencyProperty IncrementCommandProperty =
            DependencyProperty.Register(nameof(IncrementCommand), typeof(PreviewableCommand), typeof(TableControl));
        /// <summary>
        /// The up/down control is given this control as its DataContext, so bindings on it resolve
        /// against properties such as this one.
        /// </summary>
        public PreviewableCommand IncrementCommand
        {
            get { return (PreviewableCommand)GetValue(IncrementCommandProperty); }
            set { SetValue(IncrementCommandProperty, value); }
        }

        public static readonly DependencyProperty DecrementCommandProperty =
            DependencyProperty.Register(nameof(DecrementCommand), typeof(PreviewableCommand), typeof(TableControl));
        public PreviewableCommand DecrementCommand
        {
            get { return (PreviewableCommand)GetValue(DecrementCommandProperty); }
            set { SetValue(DecrementCommandProperty, value); }
        }

        // AdjustmentSide
        public static readonly DependencyProperty AdjustmentSideProperty =
            DependencyProperty.Register("AdjustmentSide", typeof(FittingSide), typeof(TableControl));
        public FittingSide AdjustmentSide
        {
            get { return (FittingSide)GetValue(AdjustmentSideProperty); }
            set { SetValue(AdjustmentSideProperty, value); }
        }

        // AdjustmentSequence
        public static readonly DependencyProperty AdjustmentSequenceProperty =
            DependencyProperty.Register(nameof(AdjustmentSequence), typeof(IAdjustmentSequence), typeof(TableControl));
        public IAdjustmentSequence AdjustmentSequence
        {
            get { return (IAdjustmentSequence)GetValue(AdjustmentSequenceProperty); }
            set { SetValue(AdjustmentSequenceProperty, value); }
        }
        #endregion //Dependency Properties

        #region METHODS

        #region Update rows and cols

        /// <summary>
        /// Unsubscribing must happen before the maps are nulled, because the handlers index into
        /// those maps. The cached dictionaries' keys are exactly the rows, groups and gogs that
        /// were subscribed during the last build.
        /// </summary>
        private void ResetUI()
        {
            if (_rowToHiddenMap != null)
                foreach (var row in _rowToHiddenMap.Keys)
                    row.PropertyChanged -= OnRowHiddenChanged;
            if (_groupToCollapsedMap != null)
                foreach (var group in _groupToCollapsedMap.Keys)
                    group.PropertyChanged -= OnColumnGroupCollapsedChanged;
            if (_gogToGridMap != null)
                foreach (var gog in _gogToGridMap.Keys)
                    gog.PropertyChanged -= OnGogCollapsedChanged;

            // Every generated element and definition hangs off this one root grid, so clearing it
            // drops the whole previous layout.
            _colHeadersAndBodyGrid.Children.Clear();
            _colHeadersAndBodyGrid.ColumnDefinitions.Clear();
            _colHeadersAndBodyGrid.RowDefinitions.Clear();

            _gogToGridMap = null;
            _gogToGroupMap = null;
            _gogToColumnDefinitionMap = null;
            _groupToGridMap = null;
            _groupToGroupCellsGridMap = null;
            _groupToHeaderElementMap = null;
            _groupToColsMap = null;
            _groupToCollapsedMap = null;
            _groupToColumnDefinitionMap = null;
            _colToGridMap = null;
            _colToHeaderElementMap = null;
            _rowToHiddenMap = null;
            _rowToRowDefinitionsMap = null;
        }

        /// <summary>
        /// The order of the build steps matters. Slicing fills the maps that grid creation reads.
        /// Column grids need the group grids. Headers and cells need the collapsed cache and the
        /// column and group-cells grids. Widths need the column definitions to exist.
        /// </summary>
        private void UpdateRowsAndColumns()
        {
            ResetUI();

            // With any of the four sequences null, the table stays empty and all maps stay null.
            if (Gogs == null || Groups == null || Columns == null || Rows == null)
                return;

            _gogToGridMap = new Dictionary<IGog, Grid>();
            _gogToGroupMap = new Dictionary<IGog, List<IColumnGroup>>();
            _gogToColumnDefinitionMap = new Dictionary<IGog, ColumnDefinition>();

            _groupToGridMap = new Dictionary<IColumnGroup, Grid>();
            _groupToGroupCellsGridMap = new Dictionary<IColumnGroup, Grid>();
            _groupToHeaderElementMap = new Dictionary<IColumnGroup, FrameworkElement>();
            _groupToColsMap = new Dictionary<IColumnGroup, List<IColumn>>();
            _groupToCollapsedMap = new Dictionary<IColumnGroup, bool>();
            _groupToColumnDefinitionMap = new Dictionary<IColumnGroup, ColumnDefinition>();

            _colToGridMap = new Dictionary<IColumn, Grid>();
            _colToHeaderElementMap = new Dictionary<IColumn, FrameworkElement>();

            _rowToHiddenMap = new Dictionary<IRow, bool>();
            _rowToRowDefinitionsMap = new Dictionary<IRow, List<RowDefinition>>();

            AddColumnsToColumnGroups();
            AddGroupsToGogs();
            CreateGridsForGogsAndGroups();
            CreateGridsForColumns();
            CreateGroupCellsGrids();
            CreateHeaders();
            CreateCells();
            CreateOuterBorder();

            // Each group's star weight is compared only with the other groups in the same gog
            // grid. For example, two expanded groups of 3 and 2 columns get weights 3 and 2, which
            // is a 60/40 split.
            var groupWidths = CalcColumnGroupWidths();
            foreach (var group in groupWidths.Keys)
                _groupToColumnDefinitionMap[group].Width = new GridLength(groupWidths[group], GridUnitType.Star);

            var gogWidths = CalcGogWidths();
            foreach (var gog in gogWidths.Keys)
            {
                _gogToColumnDefinitionMap[gog].Width = new GridLength(gogWidths[gog], GridUnitType.Star);
                // Keeps every gog, including a collapsed one weighted 3, at least 54
                // device-independent pixels wide, whatever its star share.
                _gogToColumnDefinitionMap[gog].MinWidth = 54;
            }

        }

        /// <summary>
        /// Columns is one flat sequence, consumed in order, with each group taking the next
        /// ColumnCount items. For example, counts 2 and 3 over columns c1 to c5 give group A c1 and
        /// c2, and group B c3 to c5. If the columns run out, later groups get short or empty lists,
        /// and extra columns are ignored. A repeated group makes Add throw.
        /// </summary>
        private void AddColumnsToColumnGroups()
        {
            var columnEnumerator = Columns.GetEnumerator();

            foreach (var group in Groups)
            {
                var columns = new List<IColumn>();
                for (var colCount = 0; colCount < group.ColumnCount; colCount++)
                {
                    if (columnEnumerator.MoveNext())
                    {
                        var column = columnEnumerator.Current;
                        columns.Add(column);
                    }
                }
                _groupToColsMap.Add(group, columns);
            }

            columnEnumerator.Dispose();
        }

        /// <summary>
        /// Slices Groups across gogs in the same way, using each gog's GroupCount. For example,
        /// counts 1 and 2 over groups g1 to g3 give the first gog g1, and the second gog g2 and g3.
        /// </summary>
        private void AddGroupsToGogs()
        {
            var groupEnumerator = Groups.GetEnumerator();

            foreach (var gog in Gogs)
            {
                var groups = new List<IColumnGroup>();
                for (var groupCount = 0; groupCount < gog.GroupCount; groupCount++)
                {
                    if (groupEnumerator.MoveNext())
                    {
                        var group = groupEnumerator.Current;
                        groups.Add(group);
                    }
                }
                _gogToGroupMap.Add(gog, groups);
            }

            groupEnumerator.Dispose();
        }

        /// <summary>
        /// Draws the single rounded frame over the whole table. A ColumnSpan of 100 is clamped by
        /// Grid to the actual number of gog columns. The top row of GogHeaderHeight keeps the frame
        /// below the gog headers. ZIndex 2 draws it above the gog grids added before it. With no
        /// Background, its interior does not take mouse hits.
        /// </summary>
        private void CreateOuterBorder()
        {
            var outerBorderGrid = new Grid();
            outerBorderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(GogHeaderHeight) });
            outerBorderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Panel.SetZIndex(outerBorderGrid, 2);
            Grid.SetColumnSpan(outerBorderGrid, 100);

            var border = new Border
            {
                CornerRadius = BorderCornerRadius,
                BorderBrush = _neutral30Brush,
                BorderThickness = new Thickness(1),
                SnapsToDevicePixels = true
            };
            Grid.SetRow(border, 1);
            outerBorderGrid.Children.Add(border);

            _colHeadersAndBodyGrid.Children.Add(outerBorderGrid);
        }

        /// <summary>
        /// Adds one root column and grid per gog, with row 0 for the header and row 1 for the
        /// groups. Inside row 1 each group gets its own grid and star column. Each group grid has a
        /// header row of ColumnHeaderHeight and a body row, plus one star column per sliced column.
        /// It also subscribes to PropertyChanged on each gog and group.
        /// </summary>
        private void CreateGridsForGogsAndGroups()
        {
            var gogCount = 0;
            foreach (var gog in Gogs)
            {
                var gogColumnDefinition = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
                _colHeadersAndBodyGrid.ColumnDefinitions.Add(gogColumnDefinition);

                var gogGrid = new Grid();
                _colHeadersAndBodyGrid.Children.Add(gogGrid);
                Grid.SetColumn(gogGrid, gogCount);

                // Every gog after the first draws a 1-pixel divider on its left edge, starting at
                // row 1 so the header row has none. The first gog needs none because the outer
                // border frames it.
                if (gogCount > 0)
                {
                    var gogBorder = new Border
                    {
                        BorderBrush = _neutral30Brush,
                        BorderThickness = new Thickness(1, 0, 0, 0),
                        SnapsToDevicePixels = true
                    };
                    Grid.SetRow(gogBorder, 1);
                    // A span of 2 from row 1 reaches past the grid's two rows and is clamped to
                    // the last row.
                    Grid.SetRowSpan(gogBorder, 2);
                    Panel.SetZIndex(gogBorder, 2);
                    gogGrid.Children.Add(gogBorder);
                }

                _gogToGridMap.Add(gog, gogGrid);
                _gogToColumnDefinitionMap.Add(gog, gogColumnDefinition);
                gog.PropertyChanged += OnGogCollapsedChanged;

                gogGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(GogHeaderHeight) });
                gogGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // Create the grids for groups
                var groupCount = 0;
                foreach (var group in _gogToGroupMap[gog])
                {
                    var groupColumnDefinition = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
                    gogGrid.ColumnDefinitions.Add(groupColumnDefinition);

                    var groupGrid = new Grid();
                    gogGrid.Children.Add(groupGrid);
                    Grid.SetColumn(groupGrid, groupCount);
                    Grid.SetRow(groupGrid, 1);

                    _groupToGridMap.Add(group, groupGrid);
                    _groupToColumnDefinitionMap.Add(group, groupColumnDefinition);
                    // Collapsed is captured at build time. Later changes arrive through
                    // OnColumnGroupCollapsedChanged.
                    _groupToCollapsedMap.Add(group, group.Collapsed);
                    group.PropertyChanged += OnColumnGroupCollapsedChanged;

                    groupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ColumnHeaderHeight) });
                    groupGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    // Only the column definitions are created here. The column grids that fill
                    // them are added in CreateGridsForColumns.
                    foreach (var column in _groupToColsMap[group])
                    {
                        var colColumnDefinition = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
                        groupGrid.ColumnDefinitions.Add(colColumnDefinition);
                    }
                    groupCount++;
                }
                gogCount++;
            }
        }

        /// <summary>
        /// Places one grid per column in the body row of its group grid, at the column's index
        /// within the group. A collapsed group starts with its column grids collapsed.
        /// </summary>
        private void CreateGridsForColumns()
        {
            foreach (var group in Groups)
            {
                var parent = _groupToGridMap[group];
                var cols = _groupToColsMap[group];
                var colCount = 0;
                foreach (var column in cols)
                {
                    var colGrid = new Grid { Visibility = _groupToCollapsedMap[group] ? Visibility.Collapsed : Visibility.Visible };
                    Grid.SetColumn(colGrid, colCount);
                    Grid.SetRow(colGrid, 1);
                    parent.Children.Add(colGrid);

                    _colToGridMap.Add(column, colGrid);

                    colCount += 1;
                }
            }
        }

        /// <summary>
        /// Adds one overlay grid per group across the group's body row. Its visibility is the
        /// inverse of the column grids', so at any time either the per-column cells or the group
        /// cells show, never both.
        /// </summary>
        private void CreateGroupCellsGrids()
        {
            foreach (var group in Groups)
            {
                var groupGrid = _groupToGridMap[group];
                var cols = _groupToColsMap[group];

                var groupCellsGrid = new Grid { Visibility = _groupToCollapsedMap[group] ? Visibility.Visible : Visibility.Collapsed };

                Grid.SetColumnSpan(groupCellsGrid, cols.Count());
                Grid.SetRow(groupCellsGrid, 1);

                groupGrid.Children.Add(groupCellsGrid);

                _groupToGroupCellsGridMap.Add(group, groupCellsGrid);
            }
        }

        /// <summary>
        /// Builds the headers. The gog header spans its gog grid's columns, with 1000 clamped to
        /// the real count. The group header and the column headers share row 0 of the group grid,
        /// and only one kind is visible: the group header while collapsed, the column headers while
        /// expanded.
        /// </summary>
        private void CreateHeaders()
        {
            foreach (var gog in Gogs)
            {
                var gogGrid = _gogToGridMap[gog];

                var gogElement = new ContentControl
                {
                    Content = gog,
                    Style = GogHeaderStyle,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Visibility = Visibility.Visible
                };
                Grid.SetRow(gogElement, 0);
                Grid.SetColumnSpan(gogElement, 1000);

                gogGrid.Children.Add(gogElement);


                foreach (var group in _gogToGroupMap[gog])
                {
                    var groupGrid = _groupToGridMap[group];

                    var groupHeaderElement = new ContentControl
                    {
                        Content = group,
                        Style = GroupHeaderStyle,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Visibility = _groupToCollapsedMap[group] ? Visibility.Visible : Visibility.Collapsed
                    };
                    Grid.SetRow(groupHeaderElement, 0);
                    // The span comes from group.ColumnCount rather than from the length of the
                    // sliced list.
                    Grid.SetColumnSpan(groupHeaderElement, group.ColumnCount);

                    groupGrid.Children.Add(groupHeaderElement);
                    _groupToHeaderElementMap.Add(group, groupHeaderElement);

                    // Create headers for columns
                    var cols = _groupToColsMap[group];
                    var colCount = 0;
                    foreach (var col in cols)
                    {
                        var colHeaderElement = new ContentControl
                        {
                            Content = col,
                            Style = ColumnHeaderStyle,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Visibility = _groupToCollapsedMap[group] ? Visibility.Collapsed : Visibility.Visible
                        };
                        Grid.SetRow(colHeaderElement, 0);
                        Grid.SetColumn(colHeaderElement, colCount);
                        groupGrid.Children.Add(colHeaderElement);
                        _colToHeaderElementMap.Add(col, colHeaderElement);
                        colCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Each row's GroupCells and Cells are read as flat sequences in group order: one group
        /// cell per group, then one cell per column of that group. For example, with groups A (2
        /// columns) and B (1 column), GroupCells [gA, gB] and Cells [c1, c2, c3] put gA in A's
        /// overlay, c1 and c2 in A's columns, gB in B's overlay and c3 in B's column.
        /// </summary>
        private void CreateCells()
        {
            var rowCount = 0;

            foreach (var row in Rows)
            {
                var cellEnumerator = row.Cells.GetEnumerator();
                var groupCellEnumerator = row.GroupCells.GetEnumerator();

                var rowDefinitions = new List<RowDefinition>();

                foreach (var group in Groups)
                {
                    // Add group cells
                    if (groupCellEnumerator.MoveNext())
                    {
                        var value = groupCellEnumerator.Current;
                        var groupCellsGrid = _groupToGroupCellsGridMap[group];

                        // A hidden row starts at 0* height, so its elements stay in the tree and
                        // can be animated back in.
                        var rowDef = new RowDefinition { Height = new GridLength(row.Hidden ? 0 : 1, GridUnitType.Star) };
                        rowDefinitions.Add(rowDef);
                        groupCellsGrid.RowDefinitions.Add(rowDef);

                        var cellElement = new ContentControl
                        {
                            Content = value,
                            Style = GroupCellStyle,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                        };
                        // Grid.Row is the table row index. It lines up with the definition just
                        // added only if every earlier row also supplied a value for this grid.
                        Grid.SetRow(cellElement, rowCount);

                        groupCellsGrid.Children.Add(cellElement);

                        // A 1-pixel line along the top edge of the row separates it from the row
                        // above. ZIndex 2 keeps the line above the cell content.
                        var bottomBorder = new Border
                        {
                            BorderBrush = _neutral30Brush,
                            BorderThickness = new Thickness(0, 1, 0, 0),
                            SnapsToDevicePixels = true
                        };
                        Grid.SetRow(bottomBorder, rowCount);
                        Panel.SetZIndex(bottomBorder, 2);

                        groupCellsGrid.Children.Add(bottomBorder);
                    }

                    // Add  cells
                    foreach (var column in _groupToColsMap[group])
                    {
                        if (cellEnumerator.MoveNext())
                        {
                            var value = cellEnumerator.Current;
                            var colGrid = _colToGridMap[column];

                            // Same handling as group cells. Every definition created for this row,
                            // group cells and ordinary cells alike, goes into one list so they can
                            // be hidden together.
                            var rowDef = new RowDefinition { Height = new GridLength(row.Hidden ? 0 : 1, GridUnitType.Star) };
                            rowDefinitions.Add(rowDef);
                            colGrid.RowDefinitions.Add(rowDef);

                            var cellElement = new ContentControl
                            {
                                Content = value,
                                Style = CellStyle,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                            };
                            Grid.SetRow(cellElement, rowCount);

                            colGrid.Children.Add(cellElement);

                            var bottomBorder = new Border
                            {
                                BorderBrush = _neutral30Brush,
                                BorderThickness = new Thickness(0, 1, 0, 0),
                                SnapsToDevicePixels = true
                            };
                            Grid.SetRow(bottomBorder, rowCount);
                            Panel.SetZIndex(bottomBorder, 2);

                            colGrid.Children.Add(bottomBorder);
                        }
                    }
                }

                // Cached after the cells are built. ResetUI later uses these keys to unsubscribe
                // the handler added below.
                _rowToHiddenMap.Add(row, row.Hidden);
                _rowToRowDefinitionsMap.Add(row, rowDefinitions);

                row.PropertyChanged += OnRowHiddenChanged;

                rowCount += 1;
            }
        }

        #endregion //Update rows and cols

        #region Update up/down adorner

        /// <summary>
        /// Finds the bounding box, in _outerGrid coordinates, of every selected cell that is
        /// visible. NaN stands for "no cell yet". The adorner then spans 1 pixel less than the
        /// box's width and reaches 16 pixels above and below it. For example, cells spanning x from
        /// 100 to 180 and y from 40 to 70 give width 79, height 62, offsetTop 24 and offsetLeft
        /// 100.
        /// </summary>
        private void CalculateOutermostSelectedElementEdges()
        {
            // Before load, transforms and ActualWidth are not meaningful, and the adorner layer
            // may not exist yet.
            if (!IsLoaded) return;

            var selectedElements = SelectedCellsForUpDownButton;

            var topLeft = new Point(Double.NaN, Double.NaN);
            var bottomRight = new Point(Double.NaN, Double.NaN);

            if (selectedElements != null)
            {
                foreach (var dc in selectedElements)
                {
                    var cellElement = GetCellElementFromDC(dc);

                    // GetCellElementFromDC already requires IsVisible. This check additionally
                    // skips cells whose own Visibility is Hidden.
                    if (cellElement != null && cellElement.Visibility == Visibility.Visible)
                    {
                        var transform = cellElement.TransformToAncestor(_outerGrid);

                        var topLeftCell = transform.Transform(new Point(0, 0));
                        var bottomRightCell = transform.Transform(new Point(cellElement.ActualWidth, cellElement.ActualHeight));

                        if (Double.IsNaN(topLeft.X) || topLeftCell.X < topLeft.X)
                            topLeft.X = topLeftCell.X;

                        if (Double.IsNaN(topLeft.Y) || topLeftCell.Y < topLeft.Y)
                            topLeft.Y = topLeftCell.Y;

                        if (Double.IsNaN(bottomRight.X) || bottomRightCell.X > bottomRight.X)
                            bottomRight.X = bottomRightCell.X;

                        if (Double.IsNaN(bottomRight.Y) || bottomRightCell.Y > bottomRight.Y)
                            bottomRight.Y = bottomRightCell.Y;
                    }
                }
            }

            // The four coordinates are always set together, so X alone tells whether any visible
            // selected cell was found.
            if (!Double.IsNaN(topLeft.X))
            {
                var width = Math.Max(0, bottomRight.X - topLeft.X - 1);
                var height = Math.Max(0, bottomRight.Y - topLeft.Y + 32);

                var offsetTop = topLeft.Y - 16;
                var offsetLeft = topLeft.X;

                // The adorner is created once. Its layer is taken from the ScrollViewer returned
                // by WPFUtilities.FindTopmostAncestorOfType, or from this control when that
                // returns null. Placement is always relative to _outerGrid. If no layer is found,
                // the adorner is built but never added.
                if (_upDownAdorner == null)
                {

                    var parentScrollViewer = WPFUtilities.FindTopmostAncestorOfType<ScrollViewer>(this);
                    var parent = parentScrollViewer == null ? this : (Visual)parentScrollViewer;

                    var adornerLayer = AdornerLayer.GetAdornerLayer(parent);

                    var upDownControl = new UpDownControl()
                    {
                        Style = FindResource("upDownControlStyle") as Style,
                        DataContext = this
                    };
                    // Routing the up/down control's keys through the same handler keeps Tab and
                    // arrow navigation working while it holds focus.
                    upDownControl.KeyDown += TableControl_KeyDown;
                    upDownControl.MouseEnter += UpDownControl_MouseEnter;
                    upDownControl.MouseLeave += UpDownControl_MouseLeave;
                    // Use Loaded event to focus because claiming focus before the element is present results in an error and it fails
                    upDownControl.Loaded += (s, e) => upDownControl.Focus();

                    // Add adorner layer
                    _upDownAdorner = new UIElementAdorner<UpDownControl>(_outerGrid, upDownControl);
                    adornerLayer?.Add(_upDownAdorner);
                }

                var upDown = _upDownAdorner.Child;

                // Size and offsets change, and the hide animation restarts, only when the geometry
                // actually moved. Repeated recalculations with the same selection leave an ongoing
                // fade untouched.
                if (upDown.Width != width
                    || upDown.Height != height
                    || _upDownAdorner.OffsetLeft != offsetLeft
                    || _upDownAdorner.OffsetTop != offsetTop)
                {
                    upDown.Width = width;
                    upDown.Height = height;
                    _upDownAdorner.OffsetLeft = offsetLeft;
                    _upDownAdorner.OffsetTop = offsetTop;

                    AnimateUpDownControlOpacity(false);
                }

                var middleRectangle = upDown.GetChildElement("PART_MiddleRectangle");
                // Turns hit testing back on in case MiddleRect_PreviewMouseMove switched it off
                // while the pointer was over a scroll thumb.
                if (middleRectangle != null) middleRectangle.IsHitTestVisible = true;

                // Tag records whether a selection is currently shown. The else branch sets it to
                // false when no visible selected cell exists.
                upDown.Tag = true;
                // Focus goes to the up/down control so keyboard input reaches TableControl_KeyDown
                // through its KeyDown subscription.
                upDown.Focus();

            }
            else
            {
                if (_upDownAdorner != null)
                    _upDownAdorner.Child.Tag = false;
            }
        }

        /// <summary>
        /// Loaded priority runs after pending layout work on the dispatcher, so the measurement
        /// sees the new cell positions.
        /// </summary>
        private void CalculateOutermostSelectedElementEdgesOnDelay()
        {
            Dispatcher.BeginInvoke(new Action(() => { CalculateOutermostSelectedElementEdges(); }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Takes a point in this control's coordinates. For each group it scans the group-cells
        /// grid, then each column grid, and takes the first visible ContentControl whose bounds
        /// contain the point, with edges inclusive. A point on a shared edge therefore resolves to
        /// whichever cell is scanned first. It then returns that cell's first visual descendant
        /// that LassoTracker marks as selectable.
        /// </summary>
        private FrameworkElement GetSelectableObjectElementAtCoordinates(Point pt)
        {
            if (Groups != null)
            {
                foreach (var group in Groups)
                {
                    var groupChildren = _groupToGroupCellsGridMap[group].Children;
                    foreach (var child in groupChildren)
                    {
                        var contentControl = child as ContentControl;

                        if (contentControl != null && contentControl.IsVisible)
                        {
                            var transform = contentControl.TransformToAncestor(this);
                            var topLeftCell = transform.Transform(new Point(0, 0));
                            var bottomRightCell = transform.Transform(new Point(contentControl.ActualWidth, contentControl.ActualHeight));

                            if (pt.X >= topLeftCell.X
                                            && pt.X <= bottomRightCell.X
                                            && pt.Y >= topLeftCell.Y
                                            && pt.Y <= bottomRightCell.Y)
                            {
                                // If the hit cell contains nothing selectable, scanning continues
                                // with the remaining cells instead of returning.
                                var adjCell = contentControl.FindVisualDescendant(depObj => LassoTracker.GetSelectableObject((DependencyObject)depObj) != null && depObj is FrameworkElement);
                                if (adjCell != null)
                                    return adjCell as FrameworkElement;
                            }
                        }
                    }

                    foreach (var column in _groupToColsMap[group])
                    {
                        var colChildren = _colToGridMap[column].Children;
                        foreach (var child in colChildren)
                        {
                            var contentControl = child as ContentControl;

                            if (contentControl != null && contentControl.IsVisible)
                            {
                                var transform = contentControl.TransformToAncestor(this);
                                var topLeftCell = transform.Transform(new Point(0, 0));
                                var bottomRightCell = transform.Transform(new Point(contentControl.ActualWidth, contentControl.ActualHeight));

                                if (pt.X >= topLeftCell.X
                                    && pt.X <= bottomRightCell.X
                                    && pt.Y >= topLeftCell.Y
                                    && pt.Y <= bottomRightCell.Y)
                                {
                                    var adjCell = contentControl.FindVisualDescendant(depObj => LassoTracker.GetSelectableObject((DependencyObject)depObj) != null && depObj is FrameworkElement);
                                    if (adjCell != null)
                                        return adjCell as FrameworkElement;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Compares Content by reference with ==, since both sides are object. It returns the first
        /// visible match, scanning group-cells grids before column grids in group order. Border
        /// children are skipped because only ContentControls are considered.
        /// </summary>
        private FrameworkElement GetCellElementFromDC(object dc)
        {
            if (Groups != null)
            {
                foreach (var group in Groups)
                {
                    var groupChildren = _groupToGroupCellsGridMap[group].Children;
                    foreach (var child in groupChildren)
                    {
                        var contentControl = child as ContentControl;
                        if (contentControl != null
                            && contentControl.Content == dc
                            && contentControl.IsVisible)
                            return contentControl;
                    }

                    foreach (var column in _groupToColsMap[group])
                    {
                        var colChildren = _colToGridMap[column].Children;
                        foreach (var child in colChildren)
                        {
                            var contentControl = child as ContentControl;
                            if (contentControl != null
                                && contentControl.Content == dc
                                && contentControl.IsVisible)
                                return contentControl;
                        }
                    }
                }
            }

            return null;
        }

        #endregion //Up/down adorner

        #region Layout calculations

        // Pixel size is often a weighting, meaning that the columns don't have pixel widths
        // These are used for the outermost border and the up/down buttons
        // The pixel size is dynamic based on the size of the actual control, so we need these methods to calculate them

        private Dictionary<IColumnGroup, double> CalcColumnGroupWidths()
        {
            // These "constants" really should be part of the ASCs, since new ASCs would have different widths
            // But it's visually and programmatically better to locate them here
            const double desiredCollapsedGroupWidth = 2.5;   // Width of compressed group (in *col widths*, will need to convert to these units)

            // Count total number of columns and groups
            var groupCount = (double)Groups.Count();
            // Counts used below. The results are star weights, not pixels, and total columns
            // divided by groups gives the average group size. For example, with three groups of 4
            // columns and one of them collapsed: total 12, ratio 4, one collapsed group holding 4
            // columns, and 8 columns in expanded groups.
            var totalColCount = (double)_groupToColsMap.Sum(kv => kv.Value.Count);
            var colToGroupRatio = totalColCount / groupCount;

            // Count collapsed groups and cols
            var collapsedCount = (double)_groupToCollapsedMap.Sum(kv => kv.Value ? 1 : 0);
            // These counts read the collapsed cache rather than group.Collapsed, so the cache must
            // be current before this method runs.
            var collapsedColCount = (double)_groupToColsMap.Sum(kv => _groupToCollapsedMap[kv.Key] ? kv.Value.Count : 0);
            var notCollapsedCount = (double)_groupToCollapsedMap.Sum(kv => !kv.Value ? 1 : 0);
            var notCollapsedColCount = (double)_groupToColsMap.Sum(kv => _groupToCollapsedMap[kv.Key] ? 0 : kv.Value.Count);

            // Calculate desired col width of collapsed groups
            var collapsedWeightedColWidth = collapsedColCount / collapsedCount;

            // Build dict of weights for each group
            var weightedWidths = new Dictionary<IColumnGroup, double>();
            // An expanded group's share is its fraction of all expanded columns. Collapsed groups
            // are marked with -1 and later receive the common collapsed width. In the example,
            // each expanded group gets 4/8 = 0.5.
            foreach (var group in Groups)
            {
                if (!_groupToCollapsedMap[group])
                    weightedWidths.Add(group, _groupToColsMap[group].Count / notCollapsedColCount);
                else
                    weightedWidths.Add(group, -1);  // -1 indicates that its weight will be defined by another group's weight
            }

            // Build dict of pixel widths for each group (i.e., if current width is 500 then collapsedWidth is 2.5*(width of an uncollapsed group))
            var pixelWidths = new Dictionary<IColumnGroup, double>();

            // Start with current width.  Note: This could be made to be dynamic like the collapsed width is, but might we really want it to shrink?
            var totalWidth = notCollapsedColCount;


            // Expand col groups as necessary
            if (collapsedWeightedColWidth > colToGroupRatio)
            {
                // This branch runs when collapsed groups average more columns than groups overall.
                // The collapsed width is capped at the average, and the excess goes to the
                // expanded groups. For example, a collapsed 6-column group beside an expanded
                // 2-column group gives ratio 4, excess 2, total 4 and collapsed width 4.
                var additionalWidth = (collapsedWeightedColWidth - colToGroupRatio) * collapsedCount;
                totalWidth += additionalWidth;
                collapsedWeightedColWidth = colToGroupRatio;
            }

            // Expand collapsed group if there is only one
            if (notCollapsedCount > 0 && collapsedWeightedColWidth > desiredCollapsedGroupWidth)
            {
                // Aims to shrink collapsed groups to 2.5 times the width of an expanded column. In
                // the example, 12 / (8 + 2.5) ≈ 1.143 exceeds 8 / 8 = 1, so the collapsed width
                // becomes about 2.857 and the expanded total grows to about 9.143. The weights
                // still sum to the original 12 columns.
                var desiredTotalWidthCollapsed = totalColCount / (notCollapsedColCount + desiredCollapsedGroupWidth * collapsedCount); // this is just size in *weight* units for 2.5 cols
                if (desiredTotalWidthCollapsed > (totalWidth / notCollapsedColCount))
                {
                    var newPixelWidthCollapsed = desiredTotalWidthCollapsed * desiredCollapsedGroupWidth;
                    var additionalWidth = (collapsedWeightedColWidth - newPixelWidthCollapsed) * collapsedCount;
                    totalWidth += additionalWidth;
                    collapsedWeightedColWidth = newPixelWidthCollapsed;
                }
            }

            // Build dict of width of each col group
            foreach (var gw_kv in weightedWidths)
            {
                // With no group collapsed, the collapsed width is 0/0, which is NaN. Both
                // comparisons above are then false and no -1 entries exist, so each group simply
                // gets its own column count.
                if (gw_kv.Value == -1)
                {
                    pixelWidths.Add(gw_kv.Key, collapsedWeightedColWidth);
                }
                else
                {
                    // In the example, each expanded group gets 0.5 × 9.143 ≈ 4.571 beside the
                    // collapsed group's 2.857.
                    pixelWidths.Add(gw_kv.Key, gw_kv.Value * totalWidth);
                }
            }

            // Return pixel widths dict
            return pixelWidths;
        }


        private Dictionary<IGog, double> CalcGogWidths()
        {
            // An expanded gog is weighted by the total number of sliced columns in its groups, and
            // a collapsed gog gets a fixed 3. For example, gogs of 8 and 5 columns with the second
            // collapsed split the width 8 to 3, subject to the 54-pixel minimum. Only the width
            // changes here; the collapsed gog's contents stay as they are.
            const double minCollapsedGogSize = 3; // in col units

            var gogColumnWidths = new Dictionary<IGog, double>();

            foreach (var gog in Gogs)
            {
                if (!gog.Collapsed)
                {
                    var cg = _gogToGroupMap[gog];

                    var colCountForGog = 0;
                    foreach (var group in cg)
                    {
                        var cols = _groupToColsMap[group];
                        colCountForGog += cols.Count;
                    }

                    gogColumnWidths.Add(gog, colCountForGog);
                }
                else
                {
                    gogColumnWidths.Add(gog, minCollapsedGogSize);
                }
            }

            return gogColumnWidths;
        }

        #endregion //Layout calculations

        #region Event handlers for collapse and hiding

        /// <summary>
        /// Reacts only to Hidden changes that differ from the cached value. Each of the row's
        /// definitions gets its own animation, so a recalculation of the adorner is queued once per
        /// definition when they finish.
        /// </summary>
        private void OnRowHiddenChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IRow.Hidden)) return;

            var row = sender as IRow;

            if (row != null)
            {
                var hidden = row.Hidden;

                if (_rowToHiddenMap[row] != hidden)
                {
                    foreach (var rowDef in _rowToRowDefinitionsMap[row])
                    {
                        var rowChangeAnimation = hidden ? TableControlAnimations.GetHideRowAnimation() : TableControlAnimations.GetShowRowAnimation();
                        rowChangeAnimation.Completed += OnAnimateComplete;

                        rowDef.BeginAnimation(RowDefinition.HeightProperty, rowChangeAnimation);
                        // The local Height is set to the final size, so the underlying value is
                        // already correct once the animation is removed or replaced.
                        rowDef.Height = new GridLength(hidden ? 0 : 1, GridUnitType.Star);
                    }
                    _rowToHiddenMap[row] = hidden;
                }
            }
        }

        /// <summary>
        /// Collapsing or expanding one gog changes every gog's share, so all gog columns are
        /// recalculated. Each is animated from its previous star value to its new one.
        /// </summary>
        private void OnGogCollapsedChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IGog.Collapsed)) return;
            var gog = sender as IGog;
            if (gog != null)
            {
                // Recalc gog col widths
                var gogColumnWidths = CalcGogWidths();

                foreach (var g in gogColumnWidths.Keys)
                {
                    var colDef = _gogToColumnDefinitionMap[g];
                    var oldValue = colDef.Width.Value;
                    var newValue = gogColumnWidths[g];
                    // The new local width is set before the animation starts. The animation then
                    // shows the transition from the old value while the local value already holds
                    // the target.
                    colDef.Width = new GridLength(newValue, GridUnitType.Star);

                    var columnChangeAnimation = TableControlAnimations.GetColumnWidthChangeAnimation(oldValue, newValue);
                    columnChangeAnimation.Completed += OnAnimateComplete;

                    colDef.BeginAnimation(ColumnDefinition.WidthProperty, columnChangeAnimation);
                }
            }
        }

        /// <summary>
        /// Updates the cache first, because CalcColumnGroupWidths reads it. Then it swaps which
        /// side is visible: the overlay and group header while collapsed, the column grids and
        /// column headers while expanded. The side becoming visible fades in. Finally every group's
        /// width is recalculated and animated.
        /// </summary>
        private void OnColumnGroupCollapsedChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IColumnGroup.Collapsed)) return;
            var group = sender as IColumnGroup;
            if (group != null)
            {
                _groupToCollapsedMap[group] = group.Collapsed;

                var cg = _groupToGroupCellsGridMap[group];
                cg.Visibility = group.Collapsed ? Visibility.Visible : Visibility.Collapsed;

                _groupToHeaderElementMap[group].Visibility = cg.Visibility;

                var groupCollapseAnimation = TableControlAnimations.GetOpacityAnimation(group.Collapsed);
                cg.BeginAnimation(OpacityProperty, groupCollapseAnimation);

                foreach (var column in _groupToColsMap[group])
                {
                    var colGrid = _colToGridMap[column];
                    colGrid.Visibility = group.Collapsed ? Visibility.Collapsed : Visibility.Visible;

                    _colToHeaderElementMap[column].Visibility = colGrid.Visibility;

                    // The opacity animation takes the opposite flag from the group-cells
                    // animation, because the columns appear exactly when the overlay disappears.
                    var colHiddenAnimation = TableControlAnimations.GetOpacityAnimation(!group.Collapsed);
                    colGrid.BeginAnimation(OpacityProperty, colHiddenAnimation);
                }

                // Recalc col widths
                var groupWidths = CalcColumnGroupWidths();

                foreach (var g in groupWidths.Keys)
                {
                    var colDef = _groupToColumnDefinitionMap[g];
                    var oldValue = colDef.Width.Value;
                    var newValue = groupWidths[g];
                    colDef.Width = new GridLength(newValue, GridUnitType.Star);

                    var columnChangeAnimation = TableControlAnimations.GetColumnWidthChangeAnimation(oldValue, newValue);
                    columnChangeAnimation.Completed += OnAnimateComplete;

                    colDef.BeginAnimation(ColumnDefinition.WidthProperty, columnChangeAnimation);
                }
            }

        }

        /// <summary>
        /// After any row or column animation finishes, cells sit at their final positions, so the
        /// adorner bounds are recomputed once layout has settled.
        /// </summary>
        private void OnAnimateComplete(object sender, EventArgs e)
        {
            CalculateOutermostSelectedElementEdgesOnDelay();
        }

        #endregion //Event handlers for collapse and hiding

        #region Up/down adorner button stuff

        /// <summary>
        /// Applies the same opacity change to this side's up/down control and to the other side's,
        /// so both fade in and out together. Showing plays the show animation and hiding plays the
        /// hide animation. An immediate hide removes any running animation and clears the opacity
        /// back to its default.
        /// </summary>
        private void AnimateUpDownControlOpacity(bool show, bool immediate = false)
        {
            void AnimateOpacity(UpDownControl upDownControl)
            {
                upDownControl?.BeginAnimation(UIElement.OpacityProperty,
                    show
                        ? TableControlAnimations.GetShowUpDownControlAnimation()
                        : immediate ? null : TableControlAnimations.GetHideUpDownControlAnimation(500));

                if (!show && immediate)
                    upDownControl?.ClearValue(OpacityProperty);
            }

            AnimateOpacity(_upDownAdorner?.Child);
            AnimateOpacity(OtherSideTableControl?._upDownAdorner?.Child);
        }

        private void UpDownControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // While the pointer is over the up/down control, the middle rectangle is wired to pass
            // clicks and scroll-thumb hovers through. MouseLeave removes the same handlers, so the
            // subscriptions never pile up.
            AnimateUpDownControlOpacity(true);
            var middleRect = _upDownAdorner?.Child?.GetChildElement("PART_MiddleRectangle");
            if (middleRect != null)
            {
                middleRect.PreviewMouseMove += MiddleRect_PreviewMouseMove;
                middleRect.MouseLeftButtonDown += PART_MiddleRectangle_MouseLeftButtonDown;
            }
        }

        private void UpDownControl_MouseLeave(object sender, MouseEventArgs e)
        {
            AnimateUpDownControlOpacity(false);
            var middleRect = _upDownAdorner?.Child?.GetChildElement("PART_MiddleRectangle");
            if (middleRect != null)
            {
                middleRect.PreviewMouseMove -= MiddleRect_PreviewMouseMove;
                middleRect.MouseLeftButtonDown -= PART_MiddleRectangle_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// The middle rectangle covers the selected cells, so a click on it is mapped back to the
        /// cell underneath and handed to the lasso tracker. The point is in this control's
        /// coordinates, the same space that GetSelectableObjectElementAtCoordinates tests against.
        /// </summary>
        private void PART_MiddleRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mousePoint = e.GetPosition(this);
            var element = GetSelectableObjectElementAtCoordinates(mousePoint);
            var lassoParentTrackingInfo = LassoTracker.GetParentTrackingInfo(element);
            lassoParentTrackingInfo?.OnMouseDown(element, mousePoint);
        }

        private void MiddleRect_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Hit-tests the main window at the pointer while skipping the rectangle and its
            // children, looking for any visual that has a Thumb ancestor, such as a scrollbar
            // under the adorner.
            var point = e.GetPosition(System.Windows.Application.Current.MainWindow);

            Thumb hitThumb = null;
            VisualTreeHelper.HitTest(System.Windows.Application.Current.MainWindow,
                potentialHit => ReferenceEquals(potentialHit, sender) ? HitTestFilterBehavior.ContinueSkipSelfAndChildren : HitTestFilterBehavior.Continue,
                hitTestResult =>
                {
                    hitThumb = hitTestResult.VisualHit.FindTopmostAncestorOfType<Thumb>();
                    // Stops at the first hit that belongs to a thumb. Other hits keep the search
                    // going.
                    return hitThumb == null ? HitTestResultBehavior.Continue : HitTestResultBehavior.Stop;
                },
                new PointHitTestParameters(point));

            if (hitThumb != null)
            {
                // On the first thumb found, the thumb is remembered and the rectangle's hit
                // testing is turned off so the thumb receives the mouse. The rectangle then gets
                // no further PreviewMouseMove, so the thumb's MouseLeave is what restores it.
                if (_trackedScrollThumb == null)
                {
                    _trackedScrollThumb = hitThumb;
                    hitThumb.MouseLeave += Thumb_MouseLeave;
                    (sender as Rectangle).IsHitTestVisible = false;
                }
            }
            else if (_trackedScrollThumb != null)
            {
                // The pointer is no longer over a thumb, so the tracked thumb is released now. The
                // null event arguments are not read by Thumb_MouseLeave.
                Thumb_MouseLeave(_trackedScrollThumb, null);
            }
        }

        /// <summary>
        /// Detaches from the thumb, turns the middle rectangle's hit testing back on if the adorner
        /// still exists, and forgets the thumb. Only the sender is used, which lets
        /// PreviewMouseMove call this directly.
        /// </summary>
        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Thumb thumb)
            {
                thumb.MouseLeave -= Thumb_MouseLeave;
                if (_upDownAdorner?.Child?.GetChildElement("PART_MiddleRectangle") is Rectangle rect)
                {
                    rect.IsHitTestVisible = true;
                }
                _trackedScrollThumb = null;
            }
        }

        #endregion //Up/down adorner button stuff

        #endregion METHODS
    }
}
