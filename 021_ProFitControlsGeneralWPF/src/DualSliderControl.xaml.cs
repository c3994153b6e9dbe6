/*
 * Implements a control with two sliders, upper and lower, each driven by a list of tick data
 * objects, where a slider's value is the index of the selected tick in its list. Replacing a tick
 * list recalculates that slider's range and position and marks the programmatic value change so
 * the value-changed command is not executed for it. User changes move the Selected flag to the new
 * tick and execute the matching command, either at once or on thumb release when the tick asks for
 * release-only selection. Layout values and the shaded bar between the two thumbs are computed
 * properties refreshed through PropertyChanged. A boolean-to-brush converter and a custom tick
 * bar, which draws one line per tick by walking up the visual tree to find its slider and control,
 * complete the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF
{
    public partial class DualSliderControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The tick whose Selected flag this control has set; after a recalculation or a user
        /// change its index in the list equals the slider value.
        /// </summary>
        DualSliderTickData _currentTickUpper = null;
        DualSliderTickData _currentTickLower = null;

        /// <summary>
        /// Set just before the control itself assigns a slider value that differs from the current
        /// one, so the ValueChanged handler can skip executing the command for that change. The
        /// handler clears it again at its end.
        /// </summary>
        bool _lowerValueChangedInternally = false;
        bool _upperValueChangedInternally = false;
        /// <summary>
        /// Records that a value change happened, so DragCompleted knows whether a release-only
        /// command is pending. Recalculating the tick info clears it.
        /// </summary>
        bool _upperValueChanged = false;
        /// <summary>
        /// True between DragStarted and DragCompleted of the upper thumb; used to postpone the
        /// command for ticks with SelectOnDragReleaseOnly.
        /// </summary>
        bool _upperDragStarted = false;
        bool _lowerValueChanged = false;
        bool _lowerDragStarted = false;

        public DualSliderControl()
        {
            // Runs before InitializeComponent so the section GridLengths and offset already hold
            // values when the XAML bindings first read them. No handler is attached yet, so its
            // notifications go nowhere.
            CalcUIElements();

            InitializeComponent();

            this.Loaded += DualSliderControl_Loaded;
        }

        /// <summary>
        /// ShadedBarY depends on ActualHeight, which is only known after layout, so both shaded bar
        /// values are announced again once the control is loaded.
        /// </summary>
        private void DualSliderControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("ShadedBarHeight");
            OnPropertyChanged("ShadedBarY");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as plain strings and must match the computed property names
        /// exactly, or bindings to them will not refresh.
        /// </summary>
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Each tick list's getter and setter take its own lock, so upper and lower access do not
        /// block each other.
        /// </summary>
        readonly object _upperTicksLock = new object();
        readonly object _lowerTicksLock = new object();

        /// <summary>
        /// The change callback fires only when a different list instance is assigned; adding or
        /// removing items in the existing list does not recalculate the slider.
        /// </summary>
        public static readonly DependencyProperty UpperTicksProperty =
            DependencyProperty.Register("UpperTicks", typeof(List<DualSliderTickData>), typeof(DualSliderControl),
                new PropertyMetadata((o, e) => ((DualSliderControl)o).CalculateUpperSliderTickInfo()));
        public static readonly DependencyProperty LowerTicksProperty =
            DependencyProperty.Register("LowerTicks", typeof(List<DualSliderTickData>), typeof(DualSliderControl),
                new PropertyMetadata((o, e) => ((DualSliderControl)o).CalculateLowerSliderTickInfo()));

        public List<DualSliderTickData> UpperTicks
        {
            get
            {
                lock (_upperTicksLock)
                {
                    var ticks = (List<DualSliderTickData>)GetValue(UpperTicksProperty);
                    try
                    {
                        // Returns a new list holding the same tick objects, so callers can add or
                        // remove items without touching the stored list, while changes to the tick
                        // objects themselves are shared.
                        return ticks?.ToList();
                    }
                    catch { return ticks; }
                }
            }
            set
            {
                lock (_upperTicksLock)
                {
                    SetValue(UpperTicksProperty, value);
                }
            }
        }
        public List<DualSliderTickData> LowerTicks
        {
            get
            {
                lock (_lowerTicksLock)
                {
                    var ticks = (List<DualSliderTickData>)GetValue(LowerTicksProperty);
                    try
                    {
                        return ticks?.ToList();
                    }
                    catch { return ticks; }
                }
            }
            set
            {
                lock (_lowerTicksLock)
                {
                    SetValue(LowerTicksProperty, value);
                }
            }
        }

        public DualSliderTickData CurrentTickUpper
        {
            get => _currentTickUpper;
            set
            {
                _currentTickUpper = value;
                OnPropertyChanged("CurrentTickUpper");
            }
        }
        public DualSliderTickData CurrentTickLower
        {
            get => _currentTickLower;
            set
            {
                _currentTickLower = value;
                OnPropertyChanged("CurrentTickLower");
            }
        }

        /// <summary>
        /// A new delegate is created on each read. It maps a slider position to the
        /// UseAlternateTickTemplate flag of the tick at that position.
        /// </summary>
        public Func<double, bool> UseAlternateTickMarkPredicateUpper => new Func<double, bool>(HasAltTick_Upper);

        bool HasAltTick_Upper(double pos)
        {
            if (UpperTicks != null)
            {
                // Upper positions are counted from the other end of the list: with UpperMaximum 4,
                // position 1 reads UpperTicks[3] and position 4 reads UpperTicks[0].
                int s = (int)(UpperMaximum - pos);
                return UpperTicks[s].UseAlternateTickTemplate;
            }
            else
                return false;
        }

        public Func<double, bool> UseAlternateTickMarkPredicateLower => new Func<double, bool>(HasAltTick_Lower);

        bool HasAltTick_Lower(double pos)
        {
            if (LowerTicks != null)
            {
                // Lower positions are used directly as the list index, so position 2 reads
                // LowerTicks[2].
                int s = (int)(pos);
                return LowerTicks[s].UseAlternateTickTemplate;
            }
            else
                return false;
        }

        /// <summary>
        /// The highest slider value, which is the tick count minus one, or 0 when there are no
        /// ticks.
        /// </summary>
        public double UpperMaximum { get; private set; } = 0.0;
        public double LowerMaximum { get; private set; } = 0.0;

        /// <summary>
        /// Brings the upper slider in line with a newly assigned tick list: chooses the current
        /// tick, sets range, value and visibility, and then refreshes the dependent heights and the
        /// shaded bar.
        /// </summary>
        private void CalculateUpperSliderTickInfo()
        {
            try
            {
                var listTick = UpperSlider.Value;
                // With a null or empty list the slider is reset to 0 and collapsed.
                // CurrentTickUpper becomes null, so the ValueChanged handler skips its tick logic.
                if (UpperTicks == null || UpperTicks.Count <= 0)
                {
                    CurrentTickUpper = null;
                    UpperMaximum = 0.0;

                    var newValue = 0.0;
                    if (newValue != listTick)
                        _upperValueChangedInternally = true;

                    UpperSlider.Value = newValue;
                    UpperSlider.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // For example, 5 ticks give a range of 0 to 4.
                    UpperMaximum = UpperTicks.Count - 1;

                    // The first tick marked Selected wins, and the first tick is the fallback;
                    // with ticks A, B(selected), C the value becomes 1.
                    CurrentTickUpper = UpperTicks.FirstOrDefault(t => t.Selected);
                    if (CurrentTickUpper == null)
                        CurrentTickUpper = UpperTicks[0];

                    var newValue = UpperTicks.IndexOf(CurrentTickUpper);
                    // WPF raises ValueChanged only when the value really changes, so the
                    // suppression flag is set only then; otherwise it would stay set and swallow
                    // the next user change.
                    if (newValue != listTick)
                        _upperValueChangedInternally = true;

                    UpperSlider.Value = newValue;
                    UpperSlider.Visibility = Visibility.Visible;
                }

                // Minimum and Maximum are set after the value on every call, covering both the
                // empty and the filled case.
                UpperSlider.Minimum = 0;
                UpperSlider.Maximum = UpperMaximum;

                OnPropertyChanged("UpperSliderHeight");
                // Drops any change recorded during a drag, so releasing the thumb after the list
                // was replaced does not execute the command.
                _upperValueChanged = false;

                OnPropertyChanged("ShadedBarHeight");
                OnPropertyChanged("ShadedBarY");
            }
            catch { }
        }
        /// <summary>
        /// Same steps as the upper calculation, applied to the lower slider, its ticks, flags and
        /// height.
        /// </summary>
        private void CalculateLowerSliderTickInfo()
        {
            try
            {
                var listTick = LowerSlider.Value;

                if (LowerTicks == null || LowerTicks.Count <= 0)
                {
                    CurrentTickLower = null;
                    LowerMaximum = 0.0;

                    var newValue = 0.0;
                    if (newValue != listTick)
                        _lowerValueChangedInternally = true;

                    LowerSlider.Value = newValue;
                    LowerSlider.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LowerMaximum = LowerTicks.Count - 1;

                    CurrentTickLower = LowerTicks.FirstOrDefault(t => t.Selected);
                    if (CurrentTickLower == null)
                        CurrentTickLower = LowerTicks[0];

                    var newValue = LowerTicks.IndexOf(CurrentTickLower);
                    if (newValue != listTick)
                        _lowerValueChangedInternally = true;

                    LowerSlider.Value = newValue;
                    LowerSlider.Visibility = Visibility.Visible;
                }

                LowerSlider.Minimum = 0;
                LowerSlider.Maximum = LowerMaximum;

                OnPropertyChanged("LowerSliderHeight");
                _lowerValueChanged = false;

                OnPropertyChanged("ShadedBarHeight");
                OnPropertyChanged("ShadedBarY");
            }
            catch { }
        }

        /// <summary>
        /// These layout properties call CalcUIElements on change; their defaults are a 24 pixel
        /// thumb, an even 0.5 split, 12 pixels per tick and a 22 pixel tick mark.
        /// </summary>
        public static readonly DependencyProperty ThumbDiameterProperty =
            DependencyProperty.Register("ThumbDiameter", typeof(double), typeof(DualSliderControl),
                new PropertyMetadata(24.0, (o, e) => (o as DualSliderControl).CalcUIElements()));
        public static readonly DependencyProperty UpperHeightRatioProperty =
            DependencyProperty.Register("UpperHeightRatio", typeof(double), typeof(DualSliderControl),
                new PropertyMetadata(0.5, (o, e) => (o as DualSliderControl).CalcUIElements()));
        public static readonly DependencyProperty GapBetweenTicksProperty =
            DependencyProperty.Register("GapBetweenTicks", typeof(double), typeof(DualSliderControl),
                new PropertyMetadata(12.0, (o, e) => (o as DualSliderControl).CalcUIElements()));
        public static readonly DependencyProperty TickMarkWidthProperty =
            DependencyProperty.Register("TickMarkWidth", typeof(double), typeof(DualSliderControl),
                new PropertyMetadata(22.0, (o, e) => (o as DualSliderControl).CalcUIElements()));
        /// <summary>
        /// This property and the two mirror flags below have no change callback and trigger no
        /// recalculation here.
        /// </summary>
        public static readonly DependencyProperty OuterBorderThicknessProperty =
            DependencyProperty.Register("OuterBorderThickness", typeof(double), typeof(DualSliderControl),
                new PropertyMetadata(0.0));
        public static readonly DependencyProperty AddGapBetweenSlidersProperty =
            DependencyProperty.Register("AddGapBetweenSliders", typeof(bool), typeof(DualSliderControl),
                new PropertyMetadata(false, (o, e) => (o as DualSliderControl).CalcUIElements()));
        public static readonly DependencyProperty UseMirrorOnUpperSideProperty =
            DependencyProperty.Register("UseMirrorOnUpperSide", typeof(bool), typeof(DualSliderControl),
                new PropertyMetadata(true));
        public static readonly DependencyProperty UseMirrorOnLowerSideProperty =
            DependencyProperty.Register("UseMirrorOnLowerSide", typeof(bool), typeof(DualSliderControl),
                new PropertyMetadata(false));

        public double ThumbDiameter
        {
            get => (double)GetValue(ThumbDiameterProperty);
            set => SetValue(ThumbDiameterProperty, value);
        }
        public double UpperHeightRatio
        {
            get => (double)GetValue(UpperHeightRatioProperty);
            set => SetValue(UpperHeightRatioProperty, value);
        }
        public double GapBetweenTicks
        {
            get => (double)GetValue(GapBetweenTicksProperty);
            set => SetValue(GapBetweenTicksProperty, value);
        }
        public double TickMarkWidth
        {
            get => (double)GetValue(TickMarkWidthProperty);
            set => SetValue(TickMarkWidthProperty, value);
        }
        public double OuterBorderThickness
        {
            get => (double)GetValue(OuterBorderThicknessProperty);
            set => SetValue(OuterBorderThicknessProperty, value);
        }
        public bool AddGapBetweenSliders
        {
            get => (bool)GetValue(AddGapBetweenSlidersProperty);
            set => SetValue(AddGapBetweenSlidersProperty, value);
        }
        public bool UseMirrorOnUpperSide
        {
            get => (bool)GetValue(UseMirrorOnUpperSideProperty);
            set => SetValue(UseMirrorOnUpperSideProperty, value);
        }
        public bool UseMirrorOnLowerSide
        {
            get => (bool)GetValue(UseMirrorOnLowerSideProperty);
            set => SetValue(UseMirrorOnLowerSideProperty, value);
        }

        /// <summary>
        /// Computed in CalcUIElements with private setters, so each one is announced through
        /// PropertyChanged by name rather than through a dependency property.
        /// </summary>
        public GridLength UpperSection { get; private set; }
        public GridLength LowerSection { get; private set; }
        public GridLength MiddleSection { get; private set; }
        public GridLength LowerOffset { get; private set; }
        public double LowerOffsetHeight { get; private set; }

        /// <summary>
        /// One tick gap per step plus room for the thumb: with 5 upper ticks (maximum 4), a gap of
        /// 12 and a thumb of 24, the height is 4 * 12 + 24 = 72.
        /// </summary>
        public double UpperSliderHeight => (UpperMaximum * GapBetweenTicks) + ThumbDiameter;
        public double LowerSliderHeight => (LowerMaximum * GapBetweenTicks) + ThumbDiameter;
        /// <summary>
        /// The thumb is 12 pixels wider than its diameter, so the default of 24 gives 36.
        /// </summary>
        public double ThumbWidth => ThumbDiameter + 12;

        /// <summary>
        /// Recomputes the grid sizes and offsets from the layout properties and announces every
        /// computed value that depends on them, including the slider heights and shaded bar.
        /// </summary>
        void CalcUIElements()
        {
            // The two sections share the space in star units: a ratio of 0.7 gives 0.7* above and
            // 0.3* below.
            UpperSection = new GridLength((UpperHeightRatio), GridUnitType.Star);
            OnPropertyChanged("UpperSection");
            LowerSection = new GridLength(1 - (UpperHeightRatio), GridUnitType.Star);
            OnPropertyChanged("LowerSection");

            MiddleSection = new GridLength(ThumbDiameter, GridUnitType.Pixel);
            OnPropertyChanged("MiddleSection");

            OnPropertyChanged("UpperSliderHeight");
            OnPropertyChanged("LowerSliderHeight");
            OnPropertyChanged("ThumbWidth");

            OnPropertyChanged("ShadedBarHeight");
            OnPropertyChanged("ShadedBarY");

            // When a gap between the sliders is requested, it is one tick gap high, 12 pixels by
            // default, and 0 otherwise; the same amount is used in the shaded bar math.
            LowerOffsetHeight = AddGapBetweenSliders ? GapBetweenTicks : 0;
            LowerOffset = new GridLength(AddGapBetweenSliders ? GapBetweenTicks : 0, GridUnitType.Pixel);
            OnPropertyChanged("LowerOffsetHeight");
            OnPropertyChanged("LowerOffset");
        }

        /// <summary>
        /// The command properties have no default, so they are null until bound; every execution is
        /// guarded by a null check.
        /// </summary>
        public static readonly DependencyProperty UpperValueChangedCommandProperty =
            DependencyProperty.Register("UpperValueChangedCommand", typeof(ICommand), typeof(DualSliderControl));
        public static readonly DependencyProperty LowerValueChangedCommandProperty =
            DependencyProperty.Register("LowerValueChangedCommand", typeof(ICommand), typeof(DualSliderControl));

        public ICommand UpperValueChangedCommand
        {
            get { return (ICommand)GetValue(UpperValueChangedCommandProperty); }
            set { SetValue(UpperValueChangedCommandProperty, value); }
        }

        /// <summary>
        /// Moves the Selected flag from the old tick to the tick at the new slider value, executes
        /// the command when allowed, and refreshes the shaded bar.
        /// </summary>
        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (UpperTicks != null && CurrentTickUpper != null)
            {
                // The old tick is deselected before the new one is chosen, so at most one tick in
                // the list set by this handler is Selected.
                CurrentTickUpper.Selected = false;
                _upperValueChanged = true;

                var slider = sender as Slider;
                // The double value is truncated to an int index, so 2.9 selects UpperTicks[2].
                CurrentTickUpper = UpperTicks[(int)slider.Value];
                CurrentTickUpper.Selected = true;
                // The command is run now unless the new tick wants selection on release only and a
                // thumb drag is under way; clicks and keyboard changes have no drag, so they run
                // it at once.
                if (!CurrentTickUpper.SelectOnDragReleaseOnly || !_upperDragStarted)
                {
                    if (UpperValueChangedCommand != null)
                    {
                        // Programmatic value changes from the tick recalculation are not reported
                        // through the command.
                        if (!_upperValueChangedInternally)
                            UpperValueChangedCommand.Execute(CurrentTickUpper);
                        OnPropertyChanged("ShadedBarHeight");
                        OnPropertyChanged("ShadedBarY");
                    }
                }

                OnPropertyChanged("ShadedBarHeight");
                OnPropertyChanged("ShadedBarY");
            }

            // Cleared on every call, even when the tick logic was skipped, so the flag covers
            // exactly one value change.
            _upperValueChangedInternally = false;
        }

        private void UpperThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _upperDragStarted = true;
        }

        /// <summary>
        /// On thumb release, executes the command once for a release-only tick if the value changed
        /// during the drag; other ticks already ran it in ValueChanged.
        /// </summary>
        private void UpperThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_upperValueChanged)
            {
                _upperValueChanged = false;
                if (CurrentTickUpper.SelectOnDragReleaseOnly && UpperValueChangedCommand != null)
                {
                    UpperValueChangedCommand.Execute(CurrentTickUpper);
                    _upperValueChangedInternally = false;
                }
            }
            _upperDragStarted = false;
        }

        public ICommand LowerValueChangedCommand
        {
            get { return (ICommand)GetValue(LowerValueChangedCommandProperty); }
            set { SetValue(LowerValueChangedCommandProperty, value); }
        }

        /// <summary>
        /// Mirrors the upper handler for the lower slider, its ticks and command.
        /// </summary>
        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LowerTicks != null && CurrentTickLower != null)
            {
                CurrentTickLower.Selected = false;
                _lowerValueChanged = true;

                var slider = sender as Slider;
                CurrentTickLower = LowerTicks[(int)slider.Value];
                CurrentTickLower.Selected = true;
                if (!CurrentTickLower.SelectOnDragReleaseOnly || !_lowerDragStarted)
                {
                    if (LowerValueChangedCommand != null)
                    {
                        if (!_lowerValueChangedInternally)
                            LowerValueChangedCommand.Execute(CurrentTickLower);

                        OnPropertyChanged("ShadedBarHeight");
                        OnPropertyChanged("ShadedBarY");
                    }
                }

                OnPropertyChanged("ShadedBarHeight");
                OnPropertyChanged("ShadedBarY");
            }

            _lowerValueChangedInternally = false;
        }

        private void LowerThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _lowerDragStarted = true;
        }

        /// <summary>
        /// Mirrors the upper drag release: a release-only lower tick gets its command when the
        /// thumb is let go.
        /// </summary>
        private void LowerThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_lowerValueChanged)
            {
                _lowerValueChanged = false;
                if (CurrentTickLower.SelectOnDragReleaseOnly && LowerValueChangedCommand != null)
                {
                    LowerValueChangedCommand.Execute(CurrentTickLower);
                    _lowerValueChangedInternally = false;
                }
            }

            _lowerDragStarted = false;
        }

        /// <summary>
        /// A change of the arrow color is announced as a change of ShadedBarColor, which is derived
        /// from it.
        /// </summary>
        public static readonly DependencyProperty ArrowColorProperty =
            DependencyProperty.Register("ArrowColor", typeof(Color), typeof(DualSliderControl),
                new PropertyMetadata(Color.FromArgb(0xFF, 0x21, 0x79, 0xBC), (o, e) => (o as DualSliderControl).OnPropertyChanged("ShadedBarColor")));

        public Color ArrowColor
        {
            get => (Color)GetValue(ArrowColorProperty);
            set => SetValue(ArrowColorProperty, value);
        }

        /// <summary>
        /// Keeps the arrow color's RGB but sets alpha to 0x40 out of 0xFF, so the bar is a
        /// translucent version of the arrow.
        /// </summary>
        public Color ShadedBarColor => Color.FromArgb(0x40, ArrowColor.R, ArrowColor.G, ArrowColor.B);

        /// <summary>
        /// Spans both thumbs' travel plus the gap: lower value 2, upper value 3, gap 12 and no
        /// offset give 24 + 36 = 60.
        /// </summary>
        public double ShadedBarHeight => ((GapBetweenTicks * LowerSlider.Value) + (GapBetweenTicks * UpperSlider.Value) + LowerOffsetHeight);

        /// <summary>
        /// Top of the bar measured from the upper section's share of the height, moved up by the
        /// upper travel: height 200, thumb 24, no offset, ratio 0.5 and upper value 3 give 176 *
        /// 0.5 - 36 + 12 - 1 = 63.
        /// </summary>
        public double ShadedBarY => (ActualHeight - ThumbDiameter - LowerOffsetHeight) * UpperHeightRatio - (GapBetweenTicks * UpperSlider.Value) + ThumbDiameter / 2 - 1;
    }

    /// <summary>
    /// Picks one of two brushes from a boolean value; the brushes are set as properties.
    /// </summary>
    public class BooleanToBrushConverter : IValueConverter
    {
        public Brush TrueBrush { get; set; }
        public Brush FalseBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or non-boolean value makes the cast throw, which the catch turns into
                // FalseBrush.
                if ((bool)value)
                    return TrueBrush;
                else
                    return FalseBrush;
            }
            catch
            {
                return FalseBrush;
            }
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Tick bar that draws one horizontal line per item in TickMarks, spaced evenly over its
    /// height, using the tick width of the enclosing control.
    /// </summary>
    public class DualSliderTickBar : TickBar
    {
        /// <summary>
        /// AffectsRender makes assigning a new list redraw the bar.
        /// </summary>
        public static readonly DependencyProperty TickMarksProperty = DependencyProperty.Register(
            "TickMarks", typeof(List<DualSliderTickData>), typeof(DualSliderTickBar), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsUpperTickBarProperty =
            DependencyProperty.Register("IsUpperTickBar", typeof(bool), typeof(DualSliderControl));

        public DualSliderTickBar()
        {

        }

        public Func<double, bool> UseAlternateTickMark { get; set; }
        public List<DualSliderTickData> TickMarks { get => (List<DualSliderTickData>)GetValue(TickMarksProperty); set => SetValue(TickMarksProperty, value); }

        /// <summary>
        /// Finds the enclosing Slider and control by walking up the visual tree, then draws from
        /// one end of the bar: the first tick gets a distinct mark, and each later tick is a 1
        /// pixel line one step further on.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Slider _slider = GetParent<Slider>(this);
            DualSliderControl dualSlider = GetParent<DualSliderControl>(this);

            if (TickMarks == null) return;

            double thickness = dualSlider.TickMarkWidth;
            // With right placement the marks are right-aligned in the slider's width; otherwise
            // they start at 0.
            double x = Placement == TickBarPlacement.Right ? _slider.ActualWidth - thickness : 0;

            int ticks = TickMarks.Count;
            // Step between ticks: height 100, reserved space 24 and 5 ticks give 76 / 4 = 19,
            // negated for the upper bar so its ticks run upward.
            double dy = (ActualHeight - ReservedSpace) / (ticks - 1);
            if (IsUpperTickBar) dy *= -1;

            // The upper bar starts at the bottom, for example 100 - 12 = 88, then 69, 50, 31 and
            // 12; the lower bar starts at 12 and moves down.
            double y = IsUpperTickBar ? ActualHeight - ReservedSpace / 2.0 : ReservedSpace / 2.0;
            bool first = true;
            foreach (var t in TickMarks)
            {
                if (first)
                {
                    // The upper bar's first tick is outlined at full width with a 2 pixel pen; the
                    // width is then cut by 3 pixels on each side for all later ticks.
                    if (IsUpperTickBar)
                    {
                        Pen p = new Pen(Brushes.Black, 2.0);
                        dc.DrawRectangle(null, p, new Rect(x, y - 0.5, thickness, 1));
                        x += 3;
                        thickness -= 6;
                    }
                    else
                    {
                        // The lower bar narrows before drawing, so its first tick is already a
                        // plain short line.
                        x += 3;
                        thickness -= 6;

                        Pen p = new Pen(Brushes.Black, 1.0);
                        dc.DrawLine(p, new Point(x, y - .5), new Point(x + thickness, y - .5));
                    }

                    first = false;
                }
                else
                {
                    y += dy;

                    Pen p = new Pen(Brushes.Black, 1.0);
                    dc.DrawLine(p, new Point(x, y - .5), new Point(x + thickness, y - .5));
                }
            }
        }

        /// <summary>
        /// Builds an open wave from startX to startX + width: a Bezier curve whose control points
        /// sit 4 pixels below and then 4 above startY, with the ends 1 pixel above and below it.
        /// </summary>
        private Geometry GetAlternateTickMarkGeometry(double startX, double startY, double width)
        {
            var pathGeometry = new PathGeometry();

            pathGeometry.Figures = new PathFigureCollection()
            {
                new PathFigure()
                {
                    StartPoint = new Point(startX, startY - 1),
                    Segments = new PathSegmentCollection()
                    {
                        new BezierSegment()
                        {
                            Point1 = new Point(startX + (width / 3), startY + 4),
                            Point2 = new Point(startX + ((width * 2) / 3), startY - 4),
                            Point3 = new Point(startX + width, startY + 1)
                        }
                    },
                    IsClosed = false
                }
            };

            return pathGeometry;
        }

        public bool IsUpperTickBar
        {
            get { return (bool)GetValue(IsUpperTickBarProperty); }
            set { SetValue(IsUpperTickBarProperty, value); }
        }

        /// <summary>
        /// Walks up the visual tree until it finds an ancestor of type T; it returns null when the
        /// chain ends or reaches a parent that is not a FrameworkElement.
        /// </summary>
        public static T GetParent<T>(FrameworkElement child) where T : FrameworkElement
        {
            var current = child;
            while (true)
            {
                var parent = VisualTreeHelper.GetParent(current);
                if (parent is T result)
                    return result;
                else if (parent == null || !(parent is FrameworkElement))
                    break;
                else
                    current = (FrameworkElement)parent;
            }

            return default;
        }
    }
}
