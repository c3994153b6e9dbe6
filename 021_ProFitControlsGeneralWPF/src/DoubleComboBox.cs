/*
 * DoubleComboBox shows one dropdown for a single fitting side or for both sides, drawing items
 * from LeftItemsSource and RightItemsSource. CurrentEnabledSides decides the mode. A single side
 * copies that side's list, while both sides merge the two lists into BinauralSelectionWrapper
 * rows, plus a MixedBinauralSelectionWrapper row when the two selections differ. A user pick flows
 * through OnSelectionChanged into LeftSelectedItem and RightSelectedItem, and
 * RefreshDoubleComboBox then rebuilds the list and the selection. Two flags break the feedback
 * loops between these steps, and a nested DataTemplateSelector picks a template by item type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// <para>ComboBox with single item source and selection that supports monaural and binaural fitting sides.</para>
    /// Has special behavior for FittingSides that won't fit in typical WrapperObject/ValueTemplate scenario.
    /// </summary>
    public class DoubleComboBox : ComboBox
    {
        // ==========================================================================
        // = Fields, Enums, Trivial Gets/Sets

        private bool _IgnoreSelectionChange;
        /// <summary>
        /// Set while OnSelectionChanged writes one or both side selections, so each write does not
        /// start its own refresh; a single refresh runs once all writes are done.
        /// </summary>
        private bool _IgnorePerSelectedSideItemChanges;
        /// <summary>
        /// True only while the dropdown is open, so the merged list leaves out the mixed "R / L"
        /// row.
        /// </summary>
        private bool _SuppressMixedBinauralItem;
        /// <summary>
        /// Filled in by CreateBinauralItemsSource when the two side selections differ.
        /// GetCurrentSelectedItem returns it ahead of any other match, so it must be built before
        /// the selection is recomputed.
        /// </summary>
        private MixedBinauralSelectionWrapper _CurrentMixedBinauralSelectionWrapper;

        // ==========================================================================
        // = Dependency Properties

        public static readonly DependencyProperty CurrentSideProperty =
           DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(DoubleComboBox),
              new UIPropertyMetadata(FittingSide.None, CurrentSidePropertyChanged));

        /// <summary>
        /// Which ear or ears the box edits; any change rebuilds both the items and the selection.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return (FittingSide)GetValue(CurrentSideProperty); }
            set { SetValue(CurrentSideProperty, value); }
        }

        public static void CurrentSidePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnCurrentSideChanged(e);
        }

        private void OnCurrentSideChanged(DependencyPropertyChangedEventArgs e)
        {
            // The side decides which source is shown, so both the list and the selected item are
            // recomputed.
            RefreshDoubleComboBox();
        }

        // ----------------
        // - RightItemsSource

        public static readonly DependencyProperty RightItemsSourceProperty =
           DependencyProperty.Register("RightItemsSource", typeof(IEnumerable), typeof(DoubleComboBox),
              new UIPropertyMetadata(new object[0], RightItemsSourcePropertyChanged));

        /// <summary>
        /// Defaults to an empty array. A change rebuilds only ItemsSource; SelectedItem is not
        /// recomputed by this path.
        /// </summary>
        public IEnumerable RightItemsSource
        {
            get { return (IEnumerable)GetValue(RightItemsSourceProperty); }
            set { SetValue(RightItemsSourceProperty, value); }
        }

        public static void RightItemsSourcePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnRightItemsSourceChanged(e);
        }

        private void OnRightItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only the item list is rebuilt here; the selection is left to whatever the ComboBox
            // keeps after the swap.
            RefreshItemsSource();
        }

        // ----------------
        // - LeftItemsSource

        public static readonly DependencyProperty LeftItemsSourceProperty =
           DependencyProperty.Register("LeftItemsSource", typeof(IEnumerable), typeof(DoubleComboBox),
              new UIPropertyMetadata(new object[0], LeftItemsSourcePropertyChanged));

        public IEnumerable LeftItemsSource
        {
            get { return (IEnumerable)GetValue(LeftItemsSourceProperty); }
            set { SetValue(LeftItemsSourceProperty, value); }
        }

        public static void LeftItemsSourcePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnLeftItemsSourceChanged(e);
        }

        private void OnLeftItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshItemsSource();
        }

        // ----------------
        // - RightSelectedItem

        public static readonly DependencyProperty RightSelectedItemProperty =
           DependencyProperty.Register("RightSelectedItem", typeof(object), typeof(DoubleComboBox),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            RightSelectedItemPropertyChanged));

        /// <summary>
        /// Binds two-way by default, so a pick made in the box is pushed back to the bound source
        /// for the right side.
        /// </summary>
        public object RightSelectedItem
        {
            get { return GetValue(RightSelectedItemProperty); }
            set { SetValue(RightSelectedItemProperty, value); }
        }

        public static void RightSelectedItemPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnRightSelectedItemChanged(e);
        }

        private void OnRightSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            // While OnSelectionChanged is writing both sides, a refresh here would run after only
            // RightSelectedItem had changed and build a mixed row from half-updated values.
            if (_IgnorePerSelectedSideItemChanges)
            {
                return;
            }

            RefreshDoubleComboBox();
        }
        // ----------------
        // - LeftSelectedItem

        public static readonly DependencyProperty LeftSelectedItemProperty =
           DependencyProperty.Register("LeftSelectedItem", typeof(object), typeof(DoubleComboBox),
              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            LeftSelectedItemPropertyChanged));

        public object LeftSelectedItem
        {
            get { return GetValue(LeftSelectedItemProperty); }
            set { SetValue(LeftSelectedItemProperty, value); }
        }

        public static void LeftSelectedItemPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnLeftSelectedItemChanged(e);
        }

        private void OnLeftSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_IgnorePerSelectedSideItemChanges)
            {
                return;
            }

            RefreshDoubleComboBox();
        }

        // ----------------
        // - MonauralItemTemplate

        public static readonly DependencyProperty MonauralItemTemplateProperty =
           DependencyProperty.Register("MonauralItemTemplate", typeof(DataTemplate), typeof(DoubleComboBox),
              new UIPropertyMetadata(MonauralItemTemplateChanged));

        /// <summary>
        /// Template for plain single-side items, used when ShowSideIconForMonaural is false.
        /// </summary>
        public DataTemplate MonauralItemTemplate
        {
            get { return (DataTemplate)GetValue(MonauralItemTemplateProperty); }
            set { SetValue(MonauralItemTemplateProperty, value); }
        }

        /// <summary>
        /// Each template change assigns a new selector instance, so the ItemTemplateSelector
        /// property really changes and WPF selects templates again.
        /// </summary>
        private static void MonauralItemTemplateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).RefreshItemTemplateSelector();
        }

        // ----------------
        // - MonauralItemIconTemplate

        public static readonly DependencyProperty MonauralItemIconTemplateProperty =
           DependencyProperty.Register("MonauralItemIconTemplate", typeof(DataTemplate), typeof(DoubleComboBox),
              new UIPropertyMetadata(MonauralItemIconTemplateChanged));

        public DataTemplate MonauralItemIconTemplate
        {
            get { return (DataTemplate)GetValue(MonauralItemIconTemplateProperty); }
            set { SetValue(MonauralItemIconTemplateProperty, value); }
        }

        private static void MonauralItemIconTemplateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).RefreshItemTemplateSelector();
        }

        // ----------------
        // - BinauralItemTemplate

        public static readonly DependencyProperty BinauralItemTemplateProperty =
           DependencyProperty.Register("BinauralItemTemplate", typeof(DataTemplate), typeof(DoubleComboBox),
              new UIPropertyMetadata(BinauralItemTemplateChanged));

        public DataTemplate BinauralItemTemplate
        {
            get { return (DataTemplate)GetValue(BinauralItemTemplateProperty); }
            set { SetValue(BinauralItemTemplateProperty, value); }
        }

        private static void BinauralItemTemplateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).RefreshItemTemplateSelector();
        }

        // ----------------
        // - MixedBinauralSelectionItemTemplate

        public static readonly DependencyProperty MixedBinauralSelectionItemTemplateProperty =
           DependencyProperty.Register("MixedBinauralSelectionItemTemplate", typeof(DataTemplate), typeof(DoubleComboBox),
              new UIPropertyMetadata(MixedBinauralSelectionItemTemplateChanged));

        public DataTemplate MixedBinauralSelectionItemTemplate
        {
            get { return (DataTemplate)GetValue(MixedBinauralSelectionItemTemplateProperty); }
            set { SetValue(MixedBinauralSelectionItemTemplateProperty, value); }
        }

        private static void MixedBinauralSelectionItemTemplateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).RefreshItemTemplateSelector();
        }

        // ----------------
        // - IsSeparatorAddedWhenSidesDiffer

        public static readonly DependencyProperty IsSeparatorAddedWhenSidesDifferProperty =
           DependencyProperty.Register("IsSeparatorAddedWhenSidesDiffer", typeof(bool), typeof(DoubleComboBox),
              new UIPropertyMetadata(false, IsSeparatorAddedWhenSidesDifferPropertyChanged));

        /// <summary>
        /// When true, the merged list puts a Separator between the shared or right items and the
        /// items that only the left side has.
        /// </summary>
        public bool IsSeparatorAddedWhenSidesDiffer
        {
            get { return (bool)GetValue(IsSeparatorAddedWhenSidesDifferProperty); }
            set { SetValue(IsSeparatorAddedWhenSidesDifferProperty, value); }
        }

        public static void IsSeparatorAddedWhenSidesDifferPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnIsSeparatorAddedWhenSidesDifferChanged(e);
        }

        private void OnIsSeparatorAddedWhenSidesDifferChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshDoubleComboBox();
        }

        // ----------------
        // - Refresh

        public static readonly DependencyProperty RefreshProperty =
           DependencyProperty.Register("Refresh", typeof(bool), typeof(DoubleComboBox),
              new UIPropertyMetadata(false, RefreshPropertyChanged));

        /// <summary>
        /// Works as a trigger: any flip of the value refreshes the box. Setting the same value
        /// again raises no change callback, so callers must toggle it.
        /// </summary>
        public bool Refresh
        {
            get { return (bool)GetValue(RefreshProperty); }
            set { SetValue(RefreshProperty, value); }
        }

        public static void RefreshPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).RefreshDoubleComboBox();
        }

        // ----------------
        // - IsBinauralSelectionHandledByClient

        public static readonly DependencyProperty IsBinauralSelectionHandledByClientProperty =
           DependencyProperty.Register("IsBinauralSelectionHandledByClient", typeof(bool), typeof(DoubleComboBox),
              new UIPropertyMetadata(false, IsBinauralSelectionHandledByClientPropertyChanged));

        /// <summary>
        /// When true, picking a row both sides support writes only RightSelectedItem, and after
        /// each pick the current side's bindings are read again on the dispatcher.
        /// </summary>
        public bool IsBinauralSelectionHandledByClient
        {
            get { return (bool)GetValue(IsBinauralSelectionHandledByClientProperty); }
            set { SetValue(IsBinauralSelectionHandledByClientProperty, value); }
        }

        public static void IsBinauralSelectionHandledByClientPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).RefreshItemTemplateSelector();
        }

        // ----------------
        // - ShowSideIconForMonaural

        public static readonly DependencyProperty ShowSideIconForMonauralProperty =
           DependencyProperty.Register("ShowSideIconForMonaural", typeof(bool), typeof(DoubleComboBox),
              new UIPropertyMetadata(true, ShowSideIconForMonauralPropertyChanged));

        /// <summary>
        /// Read by the template selector each time it picks a template; a change rebuilds the list
        /// so that existing rows are templated again.
        /// </summary>
        public bool ShowSideIconForMonaural
        {
            get { return (bool)GetValue(ShowSideIconForMonauralProperty); }
            set { SetValue(ShowSideIconForMonauralProperty, value); }
        }

        public static void ShowSideIconForMonauralPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnShowSideIconForMonauralChanged(e);
        }

        private void OnShowSideIconForMonauralChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshDoubleComboBox();
        }

        // ----------------
        // - ShowSideIconForBinaural

        public static readonly DependencyProperty ShowSideIconForBinauralProperty =
           DependencyProperty.Register("ShowSideIconForBinaural", typeof(bool), typeof(DoubleComboBox),
              new UIPropertyMetadata(true, ShowSideIconForBinauralPropertyChanged));

        /// <summary>
        /// Copied into each BinauralSelectionWrapper as it is built, so a change only shows after
        /// the list is rebuilt.
        /// </summary>
        public bool ShowSideIconForBinaural
        {
            get { return (bool)GetValue(ShowSideIconForBinauralProperty); }
            set { SetValue(ShowSideIconForBinauralProperty, value); }
        }

        public static void ShowSideIconForBinauralPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnShowSideIconForBinauralChanged(e);
        }

        private void OnShowSideIconForBinauralChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshDoubleComboBox();
        }

        // ----------------
        // - ShowSideIconForMixedBinaural

        public static readonly DependencyProperty ShowSideIconForMixedBinauralProperty =
           DependencyProperty.Register("ShowSideIconForMixedBinaural", typeof(bool), typeof(DoubleComboBox),
              new UIPropertyMetadata(true, ShowSideIconForMixedBinauralPropertyChanged));

        /// <summary>
        /// Copied into the mixed wrapper at build time; the refresh builds a new wrapper with the
        /// new value.
        /// </summary>
        public bool ShowSideIconForMixedBinaural
        {
            get { return (bool)GetValue(ShowSideIconForMixedBinauralProperty); }
            set { SetValue(ShowSideIconForMixedBinauralProperty, value); }
        }

        public static void ShowSideIconForMixedBinauralPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleComboBox)sender).OnShowSideIconForMixedBinauralChanged(e);
        }

        private void OnShowSideIconForMixedBinauralChanged(DependencyPropertyChangedEventArgs e)
        {
            RefreshDoubleComboBox();
        }

        // ==========================================================================
        // = Public Methods

        /// <summary>
        /// Refreshes bindings to ItemsSource and SelectedItem, but also recalculates selection changes if they are dependent on CurrentSide.
        /// </summary>
        /// <remarks>This method is preferrable if you need to update ItemsSource,SelectedItem and CurrentSide</remarks>
        public void RefreshDoubleComboBox()
        {
            // Order matters: GetCurrentSelectedItem searches this.ItemsSource and returns the
            // mixed wrapper made during the rebuild, so the items must be current first.
            RefreshItemsSource();
            RefreshComboBoxSelectedItem();
        }

        // ==========================================================================
        // = Private Methods

        private void RefreshItemTemplateSelector()
        {
            // A fresh instance is needed because setting the same selector object again would not
            // count as a property change.
            this.ItemTemplateSelector = new DoubleComboBoxDataTemplateSelector(this);
        }

        private void RefreshComboBoxSelectedItem()
        {
            try
            {
                // Assigning SelectedItem raises SelectionChanged. The flag makes
                // OnSelectionChanged ignore it, so the recomputed selection is not written back
                // into the side properties. The finally clears the flag even if the assignment
                // throws.
                _IgnoreSelectionChange = true;
                this.SelectedItem = GetCurrentSelectedItem();
            }
            finally
            {
                _IgnoreSelectionChange = false;
            }
        }

        private void RefreshItemsSource()
        {
            try
            {
                _IgnoreSelectionChange = true;
                // Swapping ItemsSource can clear or change the selection, which raises
                // SelectionChanged; the flag stops that from writing a null or stale value into
                // LeftSelectedItem or RightSelectedItem.
                this.ItemsSource = GetCurrentItemsSource();
            }
            finally
            {
                _IgnoreSelectionChange = false;
            }
        }

        // ==========================================================================
        // = Protected Methods

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // The wheel event is marked handled before the base runs, so handlers further along
            // the route that skip handled events do not act on it.
            e.Handled = true;
            base.OnPreviewMouseWheel(e);
        }

        /// <summary>
        /// Turns a user pick into writes on the side properties; the two-way bindings then carry
        /// those writes out of the control.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Selection changes made by the control's own refresh methods are not user picks and
            // must not be written back.
            if (_IgnoreSelectionChange)
            {
                return;
            }

            // Uses the enabled sides rather than CurrentSide, so a binaural box with one side
            // disabled writes its pick as a single-side pick.
            var sides = CurrentEnabledSides;
            switch (sides)
            {
                case FittingSide.Binaural:
                    // Only wrapper rows carry a side. Separators and the
                    // MixedBinauralSelectionWrapper row (which does not derive from
                    // BinauralSelectionWrapper) write nothing when picked.
                    if (this.SelectedItem is BinauralSelectionWrapper)
                    {

                        try
                        {
                            // Both side writes must finish before any refresh, or the first write
                            // would rebuild the list from half-updated values.
                            _IgnorePerSelectedSideItemChanges = true;
                            var selected = (BinauralSelectionWrapper)this.SelectedItem;
                            switch (selected.SupportedSide)
                            {
                                // No side supports the value, so neither side is written.
                                case FittingSide.None:
                                    break;
                                case FittingSide.Left:
                                    LeftSelectedItem = selected.Value;
                                    break;
                                case FittingSide.Right:
                                    RightSelectedItem = selected.Value;
                                    break;
                                // The value is in both lists: both sides get it, unless the client
                                // takes over the left side itself.
                                case FittingSide.Binaural:
                                    RightSelectedItem = selected.Value;
                                    if (!IsBinauralSelectionHandledByClient)
                                    {
                                        LeftSelectedItem = selected.Value;
                                    }
                                    break;
                            }
                        }
                        finally
                        {
                            _IgnorePerSelectedSideItemChanges = false;
                            // One refresh, after the flag is cleared, rebuilds the rows and
                            // selection for the new values, so the selected sides and any mixed
                            // row match them.
                            this.RefreshDoubleComboBox();
                        }
                    }
                    break;
                case FittingSide.Left:
                    // In single-side mode the items are the raw source values, so the pick is
                    // written directly.
                    LeftSelectedItem = this.SelectedItem;
                    break;
                case FittingSide.Right:
                    RightSelectedItem = this.SelectedItem;
                    break;
            }

            // Workaround for missing refresh of both selected items for binaural in OA
            if (IsBinauralSelectionHandledByClient)
            {
                // Runs later on the dispatcher, after the current selection change and its binding
                // updates have finished. It then reads the items source and selected item for the
                // side named by CurrentSide again from their bindings; any side other than Left,
                // Binaural included, reads the right side.
                this.Dispatcher.BeginInvoke(new Function(() =>
                {
                    if (this.CurrentSide == FittingSide.Left)
                    {
                        this.GetBindingExpression(LeftItemsSourceProperty).UpdateTarget();
                        this.GetBindingExpression(LeftSelectedItemProperty).UpdateTarget();
                    }
                    else
                    {
                        this.GetBindingExpression(RightItemsSourceProperty).UpdateTarget();
                        this.GetBindingExpression(RightSelectedItemProperty).UpdateTarget();
                    }
                }));
            }
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            // While the list is open the mixed row is left out, so it cannot be picked. The mixed
            // wrapper field keeps its earlier value, because the rebuild does not touch it when
            // the row is suppressed.
            _SuppressMixedBinauralItem = true;
            this.RefreshItemsSource();
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            _SuppressMixedBinauralItem = false;
            // A full refresh after closing puts the mixed row back when the sides differ, and
            // selects it or the matching row again.
            this.RefreshDoubleComboBox();
        }

        /// <summary>
        /// Starts from CurrentSide and, only when it is Binaural, drops each side whose selection
        /// is null or an IOptionAdjustmentChoice that is not enabled. The &amp;&amp; binds tighter
        /// than ||, so the test reads "null, or a disabled choice". For example, Binaural with a
        /// null LeftSelectedItem gives RemoveSide(Left), and the other methods then treat the box
        /// by the side that is left.
        /// </summary>
        private FittingSide CurrentEnabledSides
        {
            get
            {
                var result = CurrentSide;
                if (CurrentSide == FittingSide.Binaural)
                {
                    if (LeftSelectedItem == null || LeftSelectedItem is IOptionAdjustmentChoice && !(LeftSelectedItem as IOptionAdjustmentChoice).IsEnabled)
                    {
                        result = result.RemoveSide(FittingSide.Left);
                    }

                    if (RightSelectedItem == null || RightSelectedItem is IOptionAdjustmentChoice && !(RightSelectedItem as IOptionAdjustmentChoice).IsEnabled)
                    {
                        result = result.RemoveSide(FittingSide.Right);
                    }
                }
                return result;
            }
        }

        // ==========================================================================
        // = Private Methods

        private object GetCurrentSelectedItem()
        {
            // Maps the side values to the item that the ComboBox should show as selected.
            var sides = CurrentEnabledSides;
            switch (sides)
            {
                case FittingSide.Left:
                    return LeftSelectedItem;
                case FittingSide.Right:
                    return RightSelectedItem;
                case FittingSide.None:
                case FittingSide.Binaural:
                    // None reaches this branch either from CurrentSide None, which selects
                    // nothing, or from a binaural box with both sides removed, which still matches
                    // the merged list below.
                    if (CurrentSide == FittingSide.None)
                    {
                        return null;
                    }

                    // Sides differ, so the mixed row stands for the selection. Because
                    // RefreshDoubleComboBox rebuilds the items first, this wrapper matches the
                    // current values.
                    if (_CurrentMixedBinauralSelectionWrapper != null)
                    {
                        return _CurrentMixedBinauralSelectionWrapper;
                    }

                    // ItemsSource may be null when either per-side source is null; nothing is
                    // selected then. The match is made on the left value only; when sides differ, the
                    // mixed wrapper was returned above.
                    if (this.ItemsSource == null)
                    {
                        return null;
                    }

                    foreach (object item in this.ItemsSource)
                    {
                        var wrapper = item as BinauralSelectionWrapper;
                        // The first wrapper whose value equals LeftSelectedItem wins. When both
                        // selections are null, no mixed wrapper exists and null-valued wrappers
                        // are skipped, so null is returned.
                        if (wrapper != null && wrapper.Value != null && wrapper.Value.Equals(LeftSelectedItem))
                        {
                            return wrapper;
                        }
                    }

                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// One side copies its source. Both sides, or none left after disabling, use the merged
        /// list.
        /// </summary>
        private IEnumerable GetCurrentItemsSource()
        {
            var sides = CurrentEnabledSides;
            switch (sides)
            {
                case FittingSide.Left:
                    if (LeftItemsSource != null)
                    {
                        var result = new List<object>();
                        foreach (object item in LeftItemsSource)
                        {
                            if (item != null)
                            {
                                // The string "-" in a source marks a separator, and null entries
                                // are dropped.
                                if (item.Equals("-"))
                                {
                                    result.Add(new Separator());
                                }
                                else
                                {
                                    result.Add(item);
                                }
                            }
                        }

                        return result;
                    }

                    // A missing source gives an empty list rather than null.
                    return new object[0];
                case FittingSide.Right:
                    if (RightItemsSource != null)
                    {
                        var result = new List<object>();
                        foreach (object item in RightItemsSource)
                        {
                            if (item != null)
                            {
                                if (item.Equals("-"))
                                {
                                    result.Add(new Separator());
                                }
                                else
                                {
                                    result.Add(item);
                                }
                            }
                        }

                        return result;
                    }

                    return new object[0];
                case FittingSide.None:
                case FittingSide.Binaural:
                    // CreateBinauralItemsSource returns null when either source is null, which
                    // leaves the box with no items.
                    return CreateBinauralItemsSource();
                default:
                    // Any other FittingSide value shows nothing.
                    return new object[0];
            }
        }

        /// <summary>
        /// Builds the binaural rows. Example: right [A,B], left [B,C], right selected A, left
        /// selected C. A becomes a row supported on Right and selected on Right. B is supported on
        /// both sides and not selected. C is left over, supported on Left and selected on Left.
        /// Because A differs from C, the mixed row "A (R) / C (L)" goes last.
        /// </summary>
        private IEnumerable CreateBinauralItemsSource()
        {
            // A merge needs both lists; with either missing there is no list at all.
            if (RightItemsSource == null || LeftItemsSource == null)
            {
                return null;
            }

            var result = new ArrayList();
            // A working copy of the left list, so left values matched by right values can be
            // removed and only the left-only values remain.
            var allLeftSet = new List<object>(LeftItemsSource.Cast<object>());
            foreach (var right in RightItemsSource)
            {
                // The static object.Equals treats two nulls as equal and never calls a method on a
                // null value.
                var isLeft = Equals(right, LeftSelectedItem);
                var isRight = Equals(right, RightSelectedItem);
                var selectedSide = FittingSide.None;
                if (isLeft && isRight)
                {
                    selectedSide = FittingSide.Binaural;
                }
                else if (isRight)
                {
                    selectedSide = FittingSide.Right;
                }
                else if (isLeft)
                {
                    selectedSide = FittingSide.Left;
                }

                var supportedSide = FittingSide.Right;
                // Remove takes out only the first equal left entry, so a value listed twice on the
                // left can still appear once as left-only.
                if (allLeftSet.Remove(right))
                {
                    supportedSide = FittingSide.Binaural;
                }

                // The separator test comes after Remove, so a "-" on the right also uses up one
                // "-" from the left copy.
                if (right != null && right.Equals("-"))
                {
                    result.Add(new Separator());
                }
                else
                {
                    result.Add(new BinauralSelectionWrapper(right, supportedSide, selectedSide, ShowSideIconForBinaural));
                }
            }

            // Needs both leftover left items and the flag.
            if (allLeftSet.Count > 0 && IsSeparatorAddedWhenSidesDiffer)
            {
                result.Add(new Separator());
            }

            foreach (var left in allLeftSet)
            {
                // Left-only values can only be selected by the left side.
                var selectedSide = Equals(left, LeftSelectedItem) ? FittingSide.Left : FittingSide.None;
                if (left != null && left.Equals("-"))
                {
                    result.Add(new Separator());
                }
                else
                {
                    result.Add(new BinauralSelectionWrapper(left, FittingSide.Left, selectedSide, ShowSideIconForBinaural));
                }
            }

            // Equal selections, including both null, need no mixed row, and the field is cleared
            // so GetCurrentSelectedItem falls back to matching by value.
            if (Equals(RightSelectedItem, LeftSelectedItem))
            {
                _CurrentMixedBinauralSelectionWrapper = null;
            }
            else if (!_SuppressMixedBinauralItem)
            {
                // Reached only when the dropdown is closed; the mixed row is always appended last.
                _CurrentMixedBinauralSelectionWrapper = new MixedBinauralSelectionWrapper(RightSelectedItem, LeftSelectedItem, ShowSideIconForMixedBinaural);
                result.Add(_CurrentMixedBinauralSelectionWrapper);
            }

            return result;
        }

        // ==========================================================================
        // = Nested Types

        private class DoubleComboBoxDataTemplateSelector : DataTemplateSelector
        {
            /// <summary>
            /// The owning box, read each time a template is chosen, so the template properties and
            /// ShowSideIconForMonaural are taken at that moment.
            /// </summary>
            private readonly DoubleComboBox _DoubleComboBox;

            public DoubleComboBoxDataTemplateSelector(DoubleComboBox doubleComboBox)
            {
                _DoubleComboBox = doubleComboBox;
            }

            /// <summary>
            /// Checks the item type first. Anything not a wrapper or a Separator is a raw
            /// single-side value.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (item is MixedBinauralSelectionWrapper)
                {
                    return _DoubleComboBox.MixedBinauralSelectionItemTemplate;
                }

                if (item is BinauralSelectionWrapper)
                {
                    return _DoubleComboBox.BinauralItemTemplate;
                }

                if (item is Separator)
                {
                    // No template, so the Separator draws itself.
                    return null;
                }

                if (_DoubleComboBox.ShowSideIconForMonaural)
                {
                    return _DoubleComboBox.MonauralItemIconTemplate;
                }
                return _DoubleComboBox.MonauralItemTemplate;
            }
        }

        /// <summary>
        /// Dispatcher.BeginInvoke takes a Delegate, so the lambda needs a concrete delegate type to
        /// convert to.
        /// </summary>
        private delegate void Function();

        /// <summary>
        /// One row of the merged list. SupportedSide records which lists hold the value, and
        /// OnSelectionChanged uses it to choose which side properties to write. SelectedSide
        /// records which side or sides currently have it selected, for the templates to show.
        /// </summary>
        public class BinauralSelectionWrapper
        {
            public BinauralSelectionWrapper(object value, FittingSide supportedSide, FittingSide selectedSide, bool showIcon)
            {
                this.Value = value;
                this.SupportedSide = supportedSide;
                this.SelectedSide = selectedSide;
                this.ShowSideIcon = showIcon;
            }

            public object Value { get; private set; }

            public FittingSide SupportedSide { get; private set; }

            public FittingSide SelectedSide { get; private set; }

            public bool ShowSideIcon { get; private set; }

            /// <summary>
            /// Gives the text the ComboBox shows for a row; a null value gives an empty string.
            /// </summary>
            public override string ToString()
            {
                return Value == null ? string.Empty : Value.ToString();
            }

            /// <summary>
            /// Looks up a property named "IsEnabled" on the value's runtime type by reflection. The
            /// row counts as enabled when there is no such property or it cannot be read; otherwise
            /// its value goes through Convert.ToBoolean with the invariant culture.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    var prop = Value.GetType().GetProperty("IsEnabled");
                    return prop == null || !prop.CanRead || Convert.ToBoolean(prop.GetValue(Value, null), CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// The row shown when the two ears have different selections. OnSelectionChanged ignores it
        /// when picked, and its SelectedSide is always None.
        /// </summary>
        public class MixedBinauralSelectionWrapper
        {
            public MixedBinauralSelectionWrapper(object rightValue, object leftValue, bool showIcon)
            {
                this.RightValue = rightValue;
                this.LeftValue = leftValue;
                this.ShowSideIcon = showIcon;
                this.SelectedSide = FittingSide.None;
            }

            public object RightValue { get; private set; }

            public object LeftValue { get; private set; }

            public bool ShowSideIcon { get; private set; }

            public FittingSide SelectedSide { get; private set; }

            public override string ToString()
            {
                // For example, right "A" and left "C" give "A (R) / C (L)". A null value formats
                // as empty text.
                return string.Format(CultureInfo.CurrentCulture, "{0} (R) / {1} (L)", RightValue, LeftValue);
            }
        }
    }
}
