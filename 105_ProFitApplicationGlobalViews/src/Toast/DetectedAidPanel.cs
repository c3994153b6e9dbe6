using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Lays children out in rows where consecutive aids that belong together share a row and
    /// overlap by PairOverlap. Both measure and arrange rebuild the rows, so row maps are only
    /// valid after the latest pass.
    /// </summary>
    public class DetectedAidPanel : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Maps each aid's data context to its row index. Rebuilt on every grouping pass, so a
        /// context seen once lands in one row only; a duplicate context would make Add throw.
        /// </summary>
        private readonly Dictionary<object, int> _contextToRowMap = new Dictionary<object, int>();
        /// <summary>
        /// Top position of each row, filled during arrange and indexed by the row numbers stored in
        /// the context map.
        /// </summary>
        private readonly List<double> _rowToPositionMap = new List<double>();
        /// <summary>
        /// Tallest child per row from measure. Arrange works out its own row heights from the
        /// rows it builds.
        /// </summary>
        private readonly List<double> _rowMaxHeight = new List<double>();

        /// <summary>
        /// Horizontal overlap between paired aids. Changing it re-measures because the row width
        /// depends on it.
        /// </summary>
        public static readonly DependencyProperty PairOverlapProperty = DependencyProperty.Register(
            nameof(PairOverlap),
            typeof(double),
            typeof(DetectedAidPanel),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Side changes only invalidate rendering of the nearest ancestor panel, not its measure.
        /// </summary>
        public static readonly DependencyProperty SideProperty = DependencyProperty.RegisterAttached(
            "Side",
            typeof(Side),
            typeof(DetectedAidPanel),
            new FrameworkPropertyMetadata(Side.None, OnSidePropertyChanged));
        
        /// <summary>
        /// Inherited, so elements inside a linked child's template read the same flag.
        /// </summary>
        public static readonly DependencyProperty DisplayAsLinkedProperty = DependencyProperty.RegisterAttached(
            "DisplayAsLinked",
            typeof(bool),
            typeof(DetectedAidPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Inherited like DisplayAsLinked so a child's template can react to the flipped state.
        /// </summary>
        public static readonly DependencyProperty DisplayAsFlippedProperty = DependencyProperty.RegisterAttached(
            "DisplayAsFlipped",
            typeof(bool),
            typeof(DetectedAidPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Offset from a flipped child to its partner's left edge, set during arrange. Inherited so
        /// templates can shift content by it.
        /// </summary>
        public static readonly DependencyProperty FlippedOffsetProperty = DependencyProperty.RegisterAttached(
            "FlippedOffset",
            typeof(double),
            typeof(DetectedAidPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits));

        
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems),
            typeof(IEnumerable<object>),
            typeof(DetectedAidPanel),
            new PropertyMetadata(null, OnSelectedItemsChanged));
        
        public static readonly DependencyProperty FirstSelectedItemPositionProperty = DependencyProperty.Register(
            nameof(FirstSelectedItemPosition),
            typeof(double),
            typeof(DetectedAidPanel),
            new PropertyMetadata(0.0));
        
        public double PairOverlap
        {
            get => (double)GetValue(PairOverlapProperty);
            set => SetValue(PairOverlapProperty, value);
        }

        public static Side GetSide(DependencyObject d)
        {
            if (d == null)
            {
                return Side.None;
            }

            return (Side)d.GetValue(SideProperty);
        }

        public static void SetSide(DependencyObject d, Side value)
        {
            d?.SetValue(SideProperty, value);
        }

        protected static void OnSidePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.FindVisualAncestorByType<DetectedAidPanel>()?.InvalidateVisual();
        }

        public static bool GetDisplayAsLinked(DependencyObject d)
        {
            return d != null && (bool)d.GetValue(DisplayAsLinkedProperty);
        }
        
        public static void SetDisplayAsLinked(DependencyObject d, bool value)
        {
            d?.SetValue(DisplayAsLinkedProperty, value);
        }
        
        public static bool GetDisplayAsFlipped(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisplayAsFlippedProperty);
        }

        public static void SetDisplayAsFlipped(DependencyObject obj, bool value)
        {
            obj.SetValue(DisplayAsFlippedProperty, value);
        }

        public static double GetFlippedOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(FlippedOffsetProperty);
        }

        public static void SetFlippedOffset(DependencyObject obj, double value)
        {
            obj.SetValue(FlippedOffsetProperty, value);
        }
        
        public IEnumerable<object> SelectedItems
        {
            get => (IEnumerable<object>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Nulls and items not in the current rows resolve to position 0.
        /// </summary>
        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When the SelectedItems change we need to figure out where the selection is.
            if (d is DetectedAidPanel detectedAidPanel)
            {
                // Use the row position of the first known item that is selected.
                if (e.NewValue is IEnumerable<object> selectedItems)
                {
                    // Order follows the map's key enumeration, not the order of the selection.
                    object firstSelectedDeviceName = detectedAidPanel._contextToRowMap.Keys.FirstOrDefault(context => selectedItems.Contains(context));
                    detectedAidPanel.FirstSelectedItemPosition = detectedAidPanel.GetPositionFrom(firstSelectedDeviceName);
                }
            }
        }

        public double FirstSelectedItemPosition
        {
            get => (double)GetValue(FirstSelectedItemPositionProperty);
            // Raises the CLR event on every set, even when the value is unchanged, because prev is
            // not compared with value.
            set
            {
                var prev = (double)GetValue(FirstSelectedItemPositionProperty);
                SetValue(FirstSelectedItemPositionProperty, value);
                OnFirstSelectedItemPositionChanged?.Invoke(this,
                    new DependencyPropertyChangedEventArgs(FirstSelectedItemPositionProperty, prev, value));
            }
        }

        public event DependencyPropertyChangedEventHandler OnFirstSelectedItemPositionChanged;

        /// <summary>
        /// Returns 0 for null or unknown contexts, which is indistinguishable from the first row's
        /// top.
        /// </summary>
        private double GetPositionFrom(object context)
        {
            if (context == null)
            {
                return 0.0;
            }

            if (_contextToRowMap.ContainsKey(context))
            {
                int rowIndex = _contextToRowMap[context];
                // Valid only after an arrange pass has filled the position list for this row.
                return _rowToPositionMap[rowIndex];
            }

            return 0.0;
        }
        
        /// <summary>
        /// Groups children into rows. Side effects: resets the context map and sets the Linked,
        /// Flipped and ZIndex values on children.
        /// </summary>
        protected List<List<UIElement>> GetChildrenOrderedForDisplay()
        {
            var childRows = new List<List<UIElement>>();
            _contextToRowMap.Clear();

            IDetectedAid lastDetectedAid = null;
            List<UIElement> currentRow = null;

            void StartNewRow()
            {
                currentRow = new List<UIElement>();
                childRows.Add(currentRow);
            }
            
            // Driven by size of children
            foreach (UIElement child in Children)
            {
                // Determine if the last item should be grouped together with this aid
                var detectedAid = FindDataContext(child) as IDetectedAid;
                // Children without an IDetectedAid context are skipped entirely. They get no row,
                // so they are never measured or arranged.
                if (detectedAid != null)
                {
                    if (lastDetectedAid == null)
                    {
                        // We want to start fresh with a new row here.
                        StartNewRow();
                    }
                    else
                    {
                        // New row case #1 - Standard case. If these two aids are not a "pair" then
                        // start a new row.
                        if (detectedAid.PairId == null || detectedAid.PairId != lastDetectedAid.PairId)
                        {
                            // Certain cases force a new row regardless of what data the two aids contain.

                            // Wired aids are only considered here when both have the same discovery status.
                            if (!detectedAid.IsWiredConnection || detectedAid.DiscoveryStatus == lastDetectedAid.DiscoveryStatus)
                            {
                                // New row case #2 - Both aids are on the same side (unless the data contains other sides that we
                                // might expect to pair together)
                                if (detectedAid.Side == lastDetectedAid.Side || (detectedAid.IsRight && lastDetectedAid.IsLeft))
                                {
                                    // Two aids on the same side, or a right aid following a left
                                    // one, cannot share a row. Only a left aid following a right
                                    // one can share it.
                                    StartNewRow();
                                }
                                // New row case #3 - one of the aids is fitted, and the other is not fitted. In this case, we want to
                                // keep them in different rows. This is only for wireless - wired support is elsewhere.
                                else if (!detectedAid.IsWiredConnection && detectedAid.IsFittedAid != lastDetectedAid.IsFittedAid)
                                {
                                    // Starts a new row when a wireless fitted aid and a wireless
                                    // unfitted aid are adjacent.
                                    StartNewRow();
                                }
                                // New row case #4 - both wireless aids are fitted, so we want to separate the two.
                                else if (!detectedAid.IsWiredConnection && detectedAid.IsFittedAid)
                                {
                                    StartNewRow();
                                }
                                // New row case #5 - Both aids are discovered for fittability, in which case they either have to be
                                // compatible, or we want to separate them so that users can be encouraged to select both sides to ensure
                                // we don't end up with a mismatched set.
                                else if (detectedAid.DiscoveryStatus == AidDiscoveryStatus.FittedOrFittable &&
                                         detectedAid.CheckBinauralCompatibility(lastDetectedAid) != BinauralCompatibilityResult.Compatible)
                                {
                                    // Starts a new row when both aids are fittable but not
                                    // binaurally compatible.
                                    StartNewRow();
                                }
                            }
                        }
                    }

                    lastDetectedAid = detectedAid;

                    // The current row always exists here because the first aid starts a row.
                    _contextToRowMap.Add(detectedAid, childRows.Count - 1);

                    currentRow.Add(child);
                    
                    // Nothing stops a third aid joining this row when PairIds match. Flags are
                    // only assigned when a row reaches two.
                    if (currentRow.Count == 2)
                    {
                        var firstRowAid = FindDataContext(currentRow[0]) as IDetectedAid;
                        // firstRowAid is assumed to be non-null because only IDetectedAid children
                        // enter a row.
                        bool isPaired = detectedAid.PairId != null && detectedAid.PairId == firstRowAid.PairId;
                        bool flipped = false;
                        if (isPaired)
                        {
                            // With a pair, flipped means the first child (a right aid) is drawn as
                            // the overlapping one. For example, a left aid in a normal pair flips.
                            if (detectedAid.IsSideAmbiguous != firstRowAid.IsSideAmbiguous)
                            {
                                // Flip to the side that is NOT ambiguous.
                                flipped = !firstRowAid.IsSideAmbiguous
                                    ? firstRowAid.Side == Side.Right
                                    : detectedAid.Side == Side.Left;
                            }
                            else if (detectedAid.AllowManualSideChange != firstRowAid.AllowManualSideChange)
                            {
                                // Flip to the side that we are allowed to sidechange
                                flipped = firstRowAid.AllowManualSideChange
                                    ? firstRowAid.Side == Side.Right
                                    : detectedAid.Side == Side.Left;
                            }
                            else
                            {
                                // Neither/both were ambiguous/sidechangeable, so keep the right side in their default location
                                flipped = detectedAid.Side == Side.Left;
                            }
                        }
                        
                        var i = 0;
                        foreach (var firstRowChild in currentRow)
                        {
                            // If it is a pair, the aid that overlaps its partner is linked
                            var linked = isPaired && i == (flipped ? 0 : 1);
                            
                            SetDisplayAsLinked(firstRowChild, linked);
                            SetDisplayAsFlipped(firstRowChild, flipped);
                            i++;
                        }
                    }
                }
            }

            // Z-order runs across all rows, and the linked child in each row sorts last, so it
            // draws above its partner.
            int zIndex = 0;
            foreach (var row in childRows)
            {
                // Reorders the panel elements to have the linked element appear in the foreground
                foreach (var rowChild in row.OrderBy(child => GetDisplayAsLinked(child)))
                {
                    // Clears flags left over from an earlier pass when the partner has moved to
                    // another row.
                    if (row.Count == 1)
                    {
                        // A single aid in a row is never linked or flipped
                        SetDisplayAsLinked(rowChild, false);
                        SetDisplayAsFlipped(rowChild, false);
                    }
                    SetZIndex(rowChild, zIndex++);
                }
            }

            return childRows;
        }

        /// <summary>
        /// Measures every child with the full available size. Height is the sum of the row maxima;
        /// width is the widest row minus one overlap per linked child.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size(0.0, 0.0);
            _rowMaxHeight.Clear();

            var rows = GetChildrenOrderedForDisplay();
            foreach (var row in rows)
            {
                double maxHeight = 0.0;
                double width = 0.0;
                
                // calculate the size of each row
                foreach (UIElement child in row)
                {
                    child.Measure(availableSize);

                    maxHeight = System.Math.Max(maxHeight, child.DesiredSize.Height);
                    width += child.DesiredSize.Width;
                    if (GetDisplayAsLinked(child))
                    {
                        width -= PairOverlap; // Subtract the paired overlap from the width
                    }
                }
                
                // calculate the size of the panel
                size.Height += maxHeight;
                _rowMaxHeight.Add(maxHeight);
                size.Width = System.Math.Max(size.Width, width);
            }
            
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double top = 0.0;
            // Rows are regrouped here, so row heights are taken from this pass's rows rather than
            // from the rows recorded during measure.
            _rowToPositionMap.Clear();
            var rows = GetChildrenOrderedForDisplay();
            for (var i = 0; i < rows.Count; i++)
            {
                var left = 0.0;
                double rowHeight = rows[i].Max(c => c.DesiredSize.Height);
                _rowToPositionMap.Add(top); // Capture the top as the position of this row
                
                var rowSizes = new Dictionary<UIElement, double>();
                foreach (var child in rows[i])
                {
                    // Grab the left of each item in the row
                    if (GetDisplayAsFlipped(child) != GetDisplayAsLinked(child))
                    {
                        // If this item is either flipped or linked, but not both, subtract the overlap
                        left -= PairOverlap;
                    }

                    rowSizes[child] = left;
                    
                    // Arrange each child within their row
                    child.Arrange(new Rect(left, top, child.DesiredSize.Width, rowHeight));
                    left += child.DesiredSize.Width;
                }

                // If the item is flipped, offset it by the delta of the other item's position and the item's position
                foreach (UIElement child in rows[i])
                {
                    if (GetDisplayAsFlipped(child))
                    {
                        // Assumes a flipped row has two children. A single-child row is never
                        // flipped, so First always finds the partner.
                        UIElement lastChildOfFirstRowAsOfThisPass = rows[i].First(c => c != child);
                        SetFlippedOffset(child, (rowSizes[lastChildOfFirstRowAsOfThisPass] - rowSizes[child]));
                    }
                }
                
                top += rowHeight; // Update the top to the new height
            }
            // Setup where the row beginning for the first selected item is
            var firstSelectedItem = SelectedItems?.OrderBy(item =>_contextToRowMap.ContainsKey(item) ? _contextToRowMap[item] : int.MaxValue).FirstOrDefault();
            FirstSelectedItemPosition = GetPositionFrom(firstSelectedItem);
            return finalSize;
        }

        /// <summary>
        /// ContentPresenter is itself a FrameworkElement, so both branches read the same
        /// DataContext.
        /// </summary>
        private object FindDataContext(UIElement child)
        {
            if (child is ContentPresenter contentPresenter)
            {
                return contentPresenter.DataContext;
            }

            if (child is FrameworkElement frameworkElement)
            {
                return frameworkElement.DataContext;
            }
            
            return null;
        }
    }
}
