/*
 * A WPF user control that moves one slider thumb across whole-number ticks from Minimum to Maximum
 * and reports the chosen tick separately for a left and a right side. It does not write LeftValue
 * or RightValue itself; it executes the LeftValueChanged and RightValueChanged commands. Ticks are
 * rebuilt whenever Minimum or Maximum changes. CalculateTickBarData then turns them into pixel
 * positions and spacing, and layout bindings read those through PropertyChanged. Each slider
 * change flows from OnSlider_ValueChanged to ProcessNewThumbPosition and then
 * SetValueIfSideIsCurrentAndEnabled, which fires a side's command only when that side is current,
 * set up, enabled and actually changes. Mouse capture wraps a drag in one adjustment sequence,
 * with AdjustmentSequenceBegins and AdjustmentSequenceEnds each executed once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ProFit.Framework.Components;
using Thumb = System.Windows.Controls.Primitives.Thumb;

namespace ProFit.Controls.General.WPF
{
    public partial class BinauralPositionControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// InitializeComponent must run first because UpdateGridForOrientation indexes rows and
        /// columns of _mainGrid. The ticks built here use the default Minimum 0 and Maximum 1,
        /// giving two ticks until either bound changes. The slider's starting position is set
        /// later, in OnLoaded.
        /// </summary>
        public BinauralPositionControl()
        {
            this.InitializeComponent();
            this.UpdateGridForOrientation();
            this.CreateTickCollections();
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Sets the slider's starting position once, on load. LeftValue is used when it is a number
        /// and the left side is current or SideSupported is exactly Left. Failing that, RightValue
        /// is used under the same rules, and otherwise Minimum. _inOnLoaded stays true for the
        /// whole block, so the resulting ValueChanged is ignored and no side command fires for this
        /// placement. The finally clause clears the flag even after an exception.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _inOnLoaded = true;

                if (!double.IsNaN(this.LeftValue))
                    if (this.CurrentSide.IsSideIncluded(FittingSide.Left) || this.SideSupported == FittingSide.Left)
                    {
                        _slider.Value = this.LeftValue;
                        return;
                    }

                if (!double.IsNaN(this.RightValue))
                    if (this.CurrentSide.IsSideIncluded(FittingSide.Right) || this.SideSupported == FittingSide.Right)
                    {
                        _slider.Value = this.RightValue;
                        return;
                    }

                // Reached when both values are NaN or neither side qualifies. For example,
                // LeftValue 3 with a CurrentSide that excludes left, while both value properties
                // are set, falls through to here.
                _slider.Value = this.Minimum;
            }
            catch
            {
            }
            finally
            {
                _inOnLoaded = false;
            }
        }

        #region Dependency Properties

        public static readonly DependencyProperty ShowSideInfoProperty =
            DependencyProperty.Register("ShowSideInfo", typeof(bool), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(true));

        public bool ShowSideInfo
        {
            get { return (bool)this.GetValue(BinauralPositionControl.ShowSideInfoProperty); }
            set { this.SetValue(BinauralPositionControl.ShowSideInfoProperty, value); }
        }

        /// <summary>
        /// A side counts as supported when its value property has a non-default value source, such
        /// as a local value, style or binding, or holds an expression. SideHelper merges the added
        /// sides into one FittingSide. The result is recomputed on every read and is consulted by
        /// OnLoaded, ProcessNewThumbPosition and SetValueIfSideIsCurrentAndEnabled.
        /// </summary>
        public FittingSide SideSupported
        {
            get
            {
                SideHelper sideHelper = new();
                var v = DependencyPropertyHelper.GetValueSource(this, LeftValueProperty);
                if (v.BaseValueSource != BaseValueSource.Default || v.IsExpression)
                    sideHelper.Add(FittingSide.Left);
                var v2 = DependencyPropertyHelper.GetValueSource(this, RightValueProperty);
                if (v2.BaseValueSource != BaseValueSource.Default || v2.IsExpression)
                    sideHelper.Add(FittingSide.Right);
                return sideHelper.Side;
            }
        }

        /// <summary>
        /// True only when SideSupported comes out as exactly Left or exactly Right, not any
        /// combined or other side.
        /// </summary>
        internal bool IsSingleSidedUsage()
        {
            FittingSide side = SideSupported;
            return side == FittingSide.Left || side == FittingSide.Right;
        }

        /// <summary>
        /// Registered with Inherits, so a value set on an ancestor flows down to this control and
        /// its descendants unless it is set locally. The default is Binaural.
        /// </summary>
        public static readonly DependencyProperty CrosTransmitterSideProperty =
            DependencyProperty.Register("CrosTransmitterSide", typeof(FittingSide), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(FittingSide.Binaural, FrameworkPropertyMetadataOptions.Inherits));

        public FittingSide CrosTransmitterSide
        {
            get { return (FittingSide)this.GetValue(BinauralPositionControl.CrosTransmitterSideProperty); }
            set { this.SetValue(BinauralPositionControl.CrosTransmitterSideProperty, value); }
        }

        public static readonly DependencyProperty ToolTipBaseProperty = DependencyProperty.Register("ToolTipBase",
            typeof(string), typeof(BinauralPositionControl), new PropertyMetadata(""));

        public string ToolTipBase
        {
            get { return (string)this.GetValue(BinauralPositionControl.ToolTipBaseProperty); }
            set { this.SetValue(BinauralPositionControl.ToolTipBaseProperty, value); }
        }

        public static readonly DependencyProperty ToolTipPositionPrefixProperty =
            DependencyProperty.Register("ToolTipPositionPrefix", typeof(string), typeof(BinauralPositionControl),
                new PropertyMetadata(""));

        public string ToolTipPositionPrefix
        {
            get { return (string)this.GetValue(BinauralPositionControl.ToolTipPositionPrefixProperty); }
            set { this.SetValue(BinauralPositionControl.ToolTipPositionPrefixProperty, value); }
        }

        /// <summary>
        /// No default value is registered, so this delegate is null until the host assigns one.
        /// </summary>
        public static readonly DependencyProperty PositionToLabelConverterFuncProperty =
            DependencyProperty.Register("PositionToLabelConverterFunc",
                typeof(Func<FittingSide, FittingSide, double, string>), typeof(BinauralPositionControl));

        public Func<FittingSide, FittingSide, double, string> PositionToLabelConverterFunc
        {
            get
            {
                return (Func<FittingSide, FittingSide, double, string>)this.GetValue(BinauralPositionControl
                    .PositionToLabelConverterFuncProperty);
            }
            set
            {
                this.SetValue(BinauralPositionControl.PositionToLabelConverterFuncProperty, value);
            }
        }

        public static readonly DependencyProperty PositionToTooltipTextConverterFuncProperty =
            DependencyProperty.Register("PositionToTooltipTextConverterFunc", typeof(Func<double, string>),
                typeof(BinauralPositionControl));

        public Func<double, string> PositionToTooltipTextConverterFunc
        {
            get
            {
                return (Func<double, string>)this.GetValue(
                    BinauralPositionControl.PositionToTooltipTextConverterFuncProperty);
            }
            set
            {
                this.SetValue(BinauralPositionControl.PositionToTooltipTextConverterFuncProperty, value);
            }
        }

        /// <summary>
        /// Null means no custom template has been set; the getter then falls back to the default
        /// template resource.
        /// </summary>
        private DataTemplate _tooltipTemplate;

        public DataTemplate TooltipTemplate
        {
            get
            {
                // The resource is looked up again on every read while no custom template is set.
                if (_tooltipTemplate == null)
                    return (DataTemplate)this.Resources["_defaultTooltipContentTemplate"];
                return _tooltipTemplate;
            }
            set
            {
                _tooltipTemplate = value;
                OnPropertyChanged(nameof(TooltipTemplate));
            }
        }

        public static readonly DependencyProperty FillToThumbProperty =
            DependencyProperty.Register("FillToThumb", typeof(bool), typeof(BinauralPositionControl),
                new PropertyMetadata(false));

        public bool FillToThumb
        {
            get { return (bool)this.GetValue(BinauralPositionControl.FillToThumbProperty); }
            set { this.SetValue(BinauralPositionControl.FillToThumbProperty, value); }
        }

        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(BinauralPositionControl),
                new PropertyMetadata(true));

        public bool IsSnapToTickEnabled
        {
            get { return (bool)this.GetValue(BinauralPositionControl.IsSnapToTickEnabledProperty); }
            set { this.SetValue(BinauralPositionControl.IsSnapToTickEnabledProperty, value); }
        }

        public static readonly DependencyProperty InLiveBarViewProperty =
            DependencyProperty.Register("InLiveBarView", typeof(bool), typeof(BinauralPositionControl),
                new PropertyMetadata(false));

        public bool InLiveBarView
        {
            get { return (bool)this.GetValue(BinauralPositionControl.InLiveBarViewProperty); }
            set { this.SetValue(BinauralPositionControl.InLiveBarViewProperty, value); }
        }

        public static readonly DependencyProperty LeftLiveBarValueProperty =
            DependencyProperty.Register("LeftLiveBarValue", typeof(double), typeof(BinauralPositionControl),
                new PropertyMetadata(0.0));

        public double LeftLiveBarValue
        {
            get { return (double)this.GetValue(BinauralPositionControl.LeftLiveBarValueProperty); }
            set { this.SetValue(BinauralPositionControl.LeftLiveBarValueProperty, value); }
        }

        public static readonly DependencyProperty RightLiveBarValueProperty =
            DependencyProperty.Register("RightLiveBarValue", typeof(double), typeof(BinauralPositionControl),
                new PropertyMetadata(0.0));

        public double RightLiveBarValue
        {
            get { return (double)this.GetValue(BinauralPositionControl.RightLiveBarValueProperty); }
            set { this.SetValue(BinauralPositionControl.RightLiveBarValueProperty, value); }
        }

        /// <summary>
        /// Only this setter compares first, so assigning the current radius again raises no
        /// PropertyChanged.
        /// </summary>
        private double _sliderCornerRadius = 7;

        public double SliderCornerRadius
        {
            get { return _sliderCornerRadius; }
            set
            {
                if (_sliderCornerRadius == value)
                    return;
                _sliderCornerRadius = value;
                OnPropertyChanged(nameof(SliderCornerRadius));
            }
        }

        private double _outerMargin = 5.0;

        public double OuterMargin
        {
            get { return _outerMargin; }
            set
            {
                _outerMargin = value;
                OnPropertyChanged(nameof(OuterMargin));
            }
        }

        private double _innerMargin = 5.0;

        public double InnerMargin
        {
            get { return _innerMargin; }
            set
            {
                _innerMargin = value;
                OnPropertyChanged(nameof(InnerMargin));
            }
        }

        private double _tickDiameter = 20.0;

        public double TickDiameter
        {
            get { return _tickDiameter; }
            set
            {
                _tickDiameter = value;
                OnPropertyChanged(nameof(TickDiameter));
            }
        }

        private double _thumbDiameter = 20.0;

        /// <summary>
        /// Every thumb geometry property below is derived from the diameter, so each one is
        /// announced here. The grid is also resized, because rows or columns 3 and 4 each take
        /// ThumbRadius.
        /// </summary>
        public double ThumbDiameter
        {
            get { return _thumbDiameter; }
            set
            {
                _thumbDiameter = value;
                OnPropertyChanged(nameof(ThumbDiameter));
                OnPropertyChanged(nameof(this.ThumbRadius));
                OnPropertyChanged(nameof(this.RightHalfOfThumbArea));
                OnPropertyChanged(nameof(this.LeftHalfOfThumbArea));
                OnPropertyChanged(nameof(this.TopHalfOfThumbArea));
                OnPropertyChanged(nameof(this.BottomHalfOfThumbArea));
                OnPropertyChanged(nameof(this.CenterPointOfThumbArea));
                this.UpdateGridForOrientation();
            }
        }

        private bool _isDirectionReversed;

        public bool IsDirectionReversed
        {
            get { return _isDirectionReversed; }
            set
            {
                _isDirectionReversed = value;
                OnPropertyChanged(nameof(IsDirectionReversed));
            }
        }

        private Orientation _orientation;

        /// <summary>
        /// Switching orientation swaps which grid tracks are star-sized and which use ThumbRadius.
        /// Tick pixel positions are not recomputed here; that happens on the next
        /// CalculateTickBarData call.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                OnPropertyChanged(nameof(Orientation));
                this.UpdateGridForOrientation();
            }
        }

        private bool _showLabel;

        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                _showLabel = value;
                OnPropertyChanged(nameof(ShowLabel));
            }
        }

        public static readonly DependencyProperty LabelFontFamilyProperty =
            DependencyProperty.Register("LabelFontFamily", typeof(FontFamily), typeof(BinauralPositionControl),
                new PropertyMetadata(new FontFamily("Verdana")));

        public FontFamily LabelFontFamily
        {
            get { return (FontFamily)this.GetValue(BinauralPositionControl.LabelFontFamilyProperty); }
            set { this.SetValue(BinauralPositionControl.LabelFontFamilyProperty, value); }
        }

        public static readonly DependencyProperty LabelFontSizeProperty =
            DependencyProperty.Register("LabelFontSize", typeof(double), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(12.0));

        public double LabelFontSize
        {
            get { return (double)this.GetValue(BinauralPositionControl.LabelFontSizeProperty); }
            set { this.SetValue(BinauralPositionControl.LabelFontSizeProperty, value); }
        }

        public static readonly DependencyProperty LabelFontForegroundProperty =
            DependencyProperty.Register("LabelFontForeground", typeof(Brush), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)));

        public Brush LabelFontForeground
        {
            get { return (Brush)this.GetValue(BinauralPositionControl.LabelFontForegroundProperty); }
            set { this.SetValue(BinauralPositionControl.LabelFontForegroundProperty, value); }
        }

        public static readonly DependencyProperty AllowLabelTextWrappingProperty =
            DependencyProperty.Register("AllowLabelTextWrapping", typeof(bool), typeof(BinauralPositionControl),
                new PropertyMetadata(false));

        public bool AllowLabelTextWrapping
        {
            get { return (bool)this.GetValue(BinauralPositionControl.AllowLabelTextWrappingProperty); }
            set { this.SetValue(BinauralPositionControl.AllowLabelTextWrappingProperty, value); }
        }

        public double ThumbRadius
        {
            get { return ThumbDiameter / 2; }
        }

        /// <summary>
        /// Worked example: a diameter of 20 gives a radius of 10, RightHalfOfThumbArea (0,0,10,20),
        /// BottomHalfOfThumbArea (0,10,20,10) and a centre point of (10,10).
        /// </summary>
        public Rect RightHalfOfThumbArea
        {
            get { return new Rect(0, 0, this.ThumbRadius, ThumbDiameter); }
        }

        public Rect LeftHalfOfThumbArea
        {
            get { return new Rect(ThumbRadius, 0, this.ThumbRadius, ThumbDiameter); }
        }

        public Rect TopHalfOfThumbArea
        {
            get { return new Rect(0, 0, ThumbDiameter, this.ThumbRadius); }
        }

        public Rect BottomHalfOfThumbArea
        {
            get { return new Rect(0, ThumbRadius, ThumbDiameter, this.ThumbRadius); }
        }

        public Point CenterPointOfThumbArea
        {
            get { return new Point(ThumbRadius, ThumbRadius); }
        }

        /// <summary>
        /// The bounds are ints, so every tick value is a whole number. A change to either bound
        /// rebuilds Ticks and TickDataList through OnMinimumOrMaximumChanged.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(0, OnMinimumOrMaximumChanged));

        public int Minimum
        {
            get { return (int)this.GetValue(BinauralPositionControl.MinimumProperty); }
            set { this.SetValue(BinauralPositionControl.MinimumProperty, value); }
        }

        /// <summary>
        /// Shared by both bounds. The rebuilt TickData start with TickPositionPix 0 and keep it
        /// until CalculateTickBarData runs again.
        /// </summary>
        private static void OnMinimumOrMaximumChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            BinauralPositionControl control = (BinauralPositionControl)o;
            control.CreateTickCollections();
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(1, OnMinimumOrMaximumChanged));

        public int Maximum
        {
            get { return (int)this.GetValue(BinauralPositionControl.MaximumProperty); }
            set { this.SetValue(BinauralPositionControl.MaximumProperty, value); }
        }

        /// <summary>
        /// AffectsRender requests a re-render on change. The callback also raises PropertyChanged,
        /// so bindings that go through this control's INotifyPropertyChanged see the new side too.
        /// </summary>
        public static readonly DependencyProperty CurrentSideProperty =
            DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(FittingSide.Binaural,
                    FrameworkPropertyMetadataOptions.AffectsRender, CurrentSidePropertyChanged));

        public FittingSide CurrentSide
        {
            get { return (FittingSide)this.GetValue(BinauralPositionControl.CurrentSideProperty); }
            set { this.SetValue(BinauralPositionControl.CurrentSideProperty, value); }
        }

        private static void CurrentSidePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BinauralPositionControl control = d as BinauralPositionControl;
            if (control == null)
                return;
            control.OnPropertyChanged(nameof(CurrentSide));
        }

        /// <summary>
        /// Defaults to false, so SetValueIfSideIsCurrentAndEnabled issues no left command until
        /// this is set to true.
        /// </summary>
        public static readonly DependencyProperty LeftIsEnabledProperty =
            DependencyProperty.Register("LeftIsEnabled", typeof(bool), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(false));

        public bool LeftIsEnabled
        {
            get { return (bool)this.GetValue(BinauralPositionControl.LeftIsEnabledProperty); }
            set { this.SetValue(BinauralPositionControl.LeftIsEnabledProperty, value); }
        }

        public static readonly DependencyProperty RightIsEnabledProperty =
            DependencyProperty.Register("RightIsEnabled", typeof(bool), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(false));

        public bool RightIsEnabled
        {
            get { return (bool)this.GetValue(BinauralPositionControl.RightIsEnabledProperty); }
            set { this.SetValue(BinauralPositionControl.RightIsEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsRightAvailableProperty =
            DependencyProperty.Register("IsRightAvailable", typeof(bool), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(false));

        public bool IsRightAvailable
        {
            get { return (bool)this.GetValue(BinauralPositionControl.IsRightAvailableProperty); }
            set { this.SetValue(BinauralPositionControl.IsRightAvailableProperty, value); }
        }

        public static readonly DependencyProperty IsLeftAvailableProperty =
            DependencyProperty.Register("IsLeftAvailable", typeof(bool), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(false));

        public bool IsLeftAvailable
        {
            get { return (bool)this.GetValue(BinauralPositionControl.IsLeftAvailableProperty); }
            set { this.SetValue(BinauralPositionControl.IsLeftAvailableProperty, value); }
        }

        /// <summary>
        /// The NaN default means "no value": OnLoaded skips a NaN side. In ProcessNewThumbPosition
        /// a NaN side is never moved by the bracket clamp, because both &lt; and &gt; comparisons
        /// with NaN are false. On any change the tooltips are refreshed, while the label bar is
        /// redrawn only when UpdateLabelsWhenValueChanges is true.
        /// </summary>
        public static readonly DependencyProperty LeftValueProperty =
            DependencyProperty.Register("LeftValue", typeof(double), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(double.NaN, (o, e) =>
                {
                    BinauralPositionControl control = (BinauralPositionControl)o;
                    if (control.UpdateLabelsWhenValueChanges)
                        control._labelBar.InvalidateVisual();
                    control.UpdateTooltips();
                }));

        public double LeftValue
        {
            get { return (double)this.GetValue(BinauralPositionControl.LeftValueProperty); }
            set { this.SetValue(BinauralPositionControl.LeftValueProperty, value); }
        }

        /// <summary>
        /// Same callback as LeftValue, applied to the right side.
        /// </summary>
        public static readonly DependencyProperty RightValueProperty =
            DependencyProperty.Register("RightValue", typeof(double), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(double.NaN, (o, e) =>
                {
                    BinauralPositionControl control = (BinauralPositionControl)o;
                    if (control.UpdateLabelsWhenValueChanges)
                        control._labelBar.InvalidateVisual();
                    control.UpdateTooltips();
                }));

        public double RightValue
        {
            get { return (double)this.GetValue(BinauralPositionControl.RightValueProperty); }
            set { this.SetValue(BinauralPositionControl.RightValueProperty, value); }
        }

        /// <summary>
        /// SetValueIfSideIsCurrentAndEnabled executes this command with the new tick value as its
        /// parameter. While it is null, no left value is ever reported. Replacing it redraws the
        /// label bar when UpdateLabelsWhenValueChanges is set.
        /// </summary>
        public static readonly DependencyProperty LeftValueChangedProperty =
            DependencyProperty.Register("LeftValueChanged", typeof(ICommand), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(null, (o, e) =>
                {
                    BinauralPositionControl control = (BinauralPositionControl)o;
                    if (control.UpdateLabelsWhenValueChanges)
                        control._labelBar.InvalidateVisual();
                }));

        public ICommand LeftValueChanged
        {
            get { return (ICommand)this.GetValue(BinauralPositionControl.LeftValueChangedProperty); }
            set { this.SetValue(BinauralPositionControl.LeftValueChangedProperty, value); }
        }

        public static readonly DependencyProperty RightValueChangedProperty =
            DependencyProperty.Register("RightValueChanged", typeof(ICommand), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(null, (o, e) =>
                {
                    BinauralPositionControl control = (BinauralPositionControl)o;
                    if (control.UpdateLabelsWhenValueChanges)
                        control._labelBar.InvalidateVisual();
                }));

        public ICommand RightValueChanged
        {
            get { return (ICommand)this.GetValue(BinauralPositionControl.RightValueChangedProperty); }
            set { this.SetValue(BinauralPositionControl.RightValueChangedProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so value and command changes redraw the label bar only when the host
        /// opts in. FireOnDimensionsChanged redraws it regardless of this setting.
        /// </summary>
        public static readonly DependencyProperty UpdateLabelsWhenValueChangesProperty =
            DependencyProperty.Register("UpdateLabelsWhenValueChanges", typeof(bool), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(false));

        public bool UpdateLabelsWhenValueChanges
        {
            get
            {
                return (bool)this.GetValue(BinauralPositionControl.UpdateLabelsWhenValueChangesProperty);
            }
            set { this.SetValue(BinauralPositionControl.UpdateLabelsWhenValueChangesProperty, value); }
        }

        /// <summary>
        /// Executed with a null parameter, at most once per adjustment sequence, guarded by
        /// _insideAdjustmentSequence. AdjustmentSequenceEnds is its closing counterpart.
        /// </summary>
        public static readonly DependencyProperty AdjustmentSequenceBeginsProperty =
            DependencyProperty.Register("AdjustmentSequenceBegins", typeof(ICommand), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(null));

        public ICommand AdjustmentSequenceBegins
        {
            get { return (ICommand)this.GetValue(BinauralPositionControl.AdjustmentSequenceBeginsProperty); }
            set { this.SetValue(BinauralPositionControl.AdjustmentSequenceBeginsProperty, value); }
        }

        public static readonly DependencyProperty AdjustmentSequenceEndsProperty =
            DependencyProperty.Register("AdjustmentSequenceEnds", typeof(ICommand), typeof(BinauralPositionControl),
                new FrameworkPropertyMetadata(null));

        public ICommand AdjustmentSequenceEnds
        {
            get { return (ICommand)this.GetValue(BinauralPositionControl.AdjustmentSequenceEndsProperty); }
            set { this.SetValue(BinauralPositionControl.AdjustmentSequenceEndsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Requires _mainGrid to have at least five rows and five columns. Vertical: rows 3 and 4
        /// share the height as stars, and columns 3 and 4 are fixed at ThumbRadius each, so
        /// together they are one thumb diameter wide. Horizontal swaps these roles. Example: a
        /// horizontal control with diameter 20 gets rows 3 and 4 of 10 pixels each.
        /// </summary>
        private void UpdateGridForOrientation()
        {
            if (this.Orientation == Orientation.Vertical)
            {
                _mainGrid.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Star);
                _mainGrid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
                _mainGrid.ColumnDefinitions[3].Width = new GridLength(ThumbRadius);
                _mainGrid.ColumnDefinitions[4].Width = new GridLength(ThumbRadius);
            }
            else
            {
                _mainGrid.RowDefinitions[3].Height = new GridLength(ThumbRadius);
                _mainGrid.RowDefinitions[4].Height = new GridLength(ThumbRadius);
                _mainGrid.ColumnDefinitions[3].Width = new GridLength(1, GridUnitType.Star);
                _mainGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Nothing is recomputed here. Change notifications are raised for the tick under the thumb
        /// and for each TickData's tooltip and side-visibility properties, so their bindings
        /// re-read them after a side value changes.
        /// </summary>
        private void UpdateTooltips()
        {
            OnPropertyChanged(nameof(TickDataUnderThumb));
            foreach (var tickData in this.TickDataList)
            {
                tickData.OnPropertyChanged("PositionTooltipTextOneBased");
                tickData.OnPropertyChanged("PositionTooltipTextZeroBased");
                tickData.OnPropertyChanged("ShowBinaural");
                tickData.OnPropertyChanged("ShowRight");
                tickData.OnPropertyChanged("ShowLeft");
            }
        }

        #region Tick data

        /// <summary>
        /// Builds one tick per integer from Minimum to Maximum inclusive. Example: Minimum 0 and
        /// Maximum 4 give Ticks {0,1,2,3,4} and five TickData, with zero-based strings "0" to "4"
        /// and one-based strings "1" to "5". When Maximum is below Minimum, both lists come out
        /// empty. New collections are assigned rather than edited, so the setters raise
        /// PropertyChanged. Invariant culture keeps the digit strings independent of the UI
        /// culture.
        /// </summary>
        private void CreateTickCollections()
        {
            DoubleCollection doubleCollection = new();
            List<TickData> tickDataList = new();
            for (var tickValue = this.Minimum; tickValue <= this.Maximum; ++tickValue)
            {
                doubleCollection.Add(tickValue);
                tickDataList.Add(new TickData
                {
                    TickValue = tickValue,
                    TickPositionPix = 0,
                    ZeroBasedPositionString = tickValue.ToString(CultureInfo.InvariantCulture),
                    OneBasedPositionString = (tickValue + 1).ToString(CultureInfo.InvariantCulture),
                    ParentControl = this
                });
            }

            this.Ticks = doubleCollection;
            this.TickDataList = tickDataList;
        }

        /// <summary>
        /// Ascending by construction. GetSurroundingTickValues depends on this when it takes the
        /// first and last entries as the ends of the range.
        /// </summary>
        private DoubleCollection _ticks;

        public DoubleCollection Ticks
        {
            get { return _ticks; }
            set
            {
                _ticks = value;
                OnPropertyChanged(nameof(Ticks));
            }
        }

        private List<TickData> _tickDataList;

        public List<TickData> TickDataList
        {
            get { return _tickDataList; }
            set
            {
                _tickDataList = value;
                OnPropertyChanged(nameof(TickDataList));
            }
        }

        /// <summary>
        /// The slider value is truncated and offset by Minimum to give a list index. An index
        /// outside the list gives null.
        /// </summary>
        public TickData TickDataUnderThumb
        {
            // Example: Minimum 2 and a slider value of 4.7 truncate to index 2, which is the tick
            // with value 4.
            get
            {
                var position = (int)_slider.Value - this.Minimum;
                if (position >= 0 && position < this.TickDataList.Count)
                    return this.TickDataList[position];
                return null;
            }
        }

        /// <summary>
        /// Called with the tick bar's measured size. Reserved space is subtracted only along the
        /// slider axis. Example: horizontal, width 220, ReservedSpace 20 and five ticks give
        /// TickBarWidth 200, spacing 200/4 = 50, and tick positions 0, 50, 100, 150 and 200,
        /// mirrored when IsDirectionReversed is set. ReservedSpace is stored before the null check,
        /// so TickMarkValueDirectlyUnderMouse sees it even without ticks.
        /// </summary>
        internal void CalculateTickBarData(double actualTickBarWidth, double actualTickBarHeight, double reservedSpace)
        {
            this.ReservedSpace = reservedSpace;

            if (this.TickDataList == null)
                return;

            this.TickBarWidthIncludingReservedSpace = actualTickBarWidth;
            this.TickBarHeightIncludingReservedSpace = actualTickBarHeight;
            this.TickBarWidth = this.Orientation == Orientation.Horizontal
                ? actualTickBarWidth - this.ReservedSpace
                : actualTickBarWidth;
            this.TickBarHeight = this.Orientation == Orientation.Vertical
                ? actualTickBarHeight - this.ReservedSpace
                : actualTickBarHeight;

            // With zero or one tick the spacing is set to 0 instead of dividing by a count of
            // zero.
            if (this.TickDataList.Count <= 1)
                this.SpaceBetweenTickMarks = 0;
            else
                this.SpaceBetweenTickMarks = this.Orientation == Orientation.Horizontal
                    ? this.TickBarWidth / (this.TickDataList.Count - 1)
                    : this.TickBarHeight / (this.TickDataList.Count - 1);

            foreach (var tickData in this.TickDataList)
                tickData.TickPositionPix = this.ConvertValueToPixels(tickData.TickValue);

            // All derived sizes have changed together, so they are announced in one burst.
            this.FireOnDimensionsChanged();
        }

        /// <summary>
        /// Maps the value linearly onto the axis length. The result is mirrored when the control is
        /// horizontal and reversed, or vertical and not reversed, so by default the vertical
        /// minimum sits at the far end. Example: Minimum 0, Maximum 4, length 200 and value 1 give
        /// 50 horizontally and 150 vertically. If Maximum equals Minimum, the double division
        /// yields NaN or infinity.
        /// </summary>
        internal double ConvertValueToPixels(double value)
        {
            if (this.TickDataList == null)
                return 0;

            var len = this.Orientation == Orientation.Horizontal ? this.TickBarWidth : this.TickBarHeight;
            var result = (value - this.Minimum) / (this.Maximum - this.Minimum) * len;
            if (this.Orientation == Orientation.Horizontal && this.IsDirectionReversed ||
                this.Orientation == Orientation.Vertical && !this.IsDirectionReversed)
                result = len - result;
            return result;
        }

        /// <summary>
        /// The same linear mapping without mirroring, shifted by half the reserved space. Example:
        /// value 1 with Minimum 0, Maximum 4, length 200 and ReservedSpace 20 gives 50 + 10 = 60.
        /// </summary>
        internal double ConvertValueToLengthAlongAxis(double value)
        {
            if (this.TickDataList == null)
                return 0;

            var len = this.Orientation == Orientation.Horizontal ? this.TickBarWidth : this.TickBarHeight;
            return (value - this.Minimum) / (this.Maximum - this.Minimum) * len + this.ReservedSpace / 2;
        }

        /// <summary>
        /// These are plain auto-properties with no notification of their own. CalculateTickBarData
        /// writes them, and FireOnDimensionsChanged announces all of them except
        /// SpaceBetweenTickMarks, which reaches bindings only through the tooltip hit-test
        /// properties.
        /// </summary>
        public double TickBarWidth { get; set; }

        public double TickBarHeight { get; set; }

        public double TickBarWidthIncludingReservedSpace { get; set; }

        public double TickBarHeightIncludingReservedSpace { get; set; }

        public double SpaceBetweenTickMarks { get; set; }

        public double ReservedSpace { get; set; }

        /// <summary>
        /// A new rounded rectangle is built on each read. It covers the whole tick bar including
        /// the reserved space, with corner radii equal to ThumbRadius.
        /// </summary>
        public Geometry ClipRectForFillRegion
        {
            get
            {
                return new RectangleGeometry(
                    new Rect(0, 0, this.TickBarWidthIncludingReservedSpace, this.TickBarHeightIncludingReservedSpace),
                    this.ThumbRadius, this.ThumbRadius);
            }
        }

        /// <summary>
        /// The hit-test area spans one tick spacing along the axis and one thumb diameter across
        /// it. The translation properties then centre it on the thumb. Example: horizontal, spacing
        /// 50 and diameter 20 give an area of 50 by 20, shifted by -25 + 10 = -15 on X.
        /// </summary>
        public double TooltipHitTestAreaWidth
        {
            get
            {
                return this.Orientation == Orientation.Horizontal ? this.SpaceBetweenTickMarks : ThumbDiameter;
            }
        }

        public double TooltipHitTestAreaHeight
        {
            get
            {
                return this.Orientation == Orientation.Vertical ? this.SpaceBetweenTickMarks : ThumbDiameter;
            }
        }

        public double TooltipHitTestAreaTranslationX
        {
            get
            {
                return this.Orientation == Orientation.Horizontal
                    ? -this.TooltipHitTestAreaWidth / 2 + ThumbDiameter / 2
                    : 0.0;
            }
        }

        public double TooltipHitTestAreaTranslationY
        {
            get
            {
                return this.Orientation == Orientation.Vertical
                    ? -this.TooltipHitTestAreaHeight / 2 + ThumbDiameter / 2
                    : 0.0;
            }
        }

        /// <summary>
        /// TickDataList and FillToThumb are re-announced even though they have not changed, so
        /// bindings that combine them with the new sizes are evaluated again. The label bar is
        /// redrawn unconditionally.
        /// </summary>
        private void FireOnDimensionsChanged()
        {
            OnPropertyChanged(nameof(TickBarWidth));
            OnPropertyChanged(nameof(TickBarHeight));
            OnPropertyChanged(nameof(TickBarWidthIncludingReservedSpace));
            OnPropertyChanged(nameof(TickBarHeightIncludingReservedSpace));
            OnPropertyChanged(nameof(ClipRectForFillRegion));
            OnPropertyChanged(nameof(TickDataList));
            OnPropertyChanged(nameof(ReservedSpace));
            OnPropertyChanged(nameof(FillToThumb));
            OnPropertyChanged(nameof(TooltipHitTestAreaWidth));
            OnPropertyChanged(nameof(TooltipHitTestAreaHeight));
            OnPropertyChanged(nameof(TooltipHitTestAreaTranslationX));
            OnPropertyChanged(nameof(TooltipHitTestAreaTranslationY));
            _labelBar.InvalidateVisual();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// True from GotMouseCapture until after the final placement in LostMouseCapture. While it
        /// is true, SetValueIfSideIsCurrentAndEnabled queues no sequence end, and
        /// EndAdjustmentSequenceIfNecessary does nothing.
        /// </summary>
        public static readonly DependencyProperty HasCaptureProperty =
            DependencyProperty.Register("HasCapture", typeof(bool), typeof(BinauralPositionControl),
                new PropertyMetadata(false));

        public bool HasCapture
        {
            get { return (bool)this.GetValue(BinauralPositionControl.HasCaptureProperty); }
            set { this.SetValue(BinauralPositionControl.HasCaptureProperty, value); }
        }

        public static readonly DependencyProperty CurrentTickUnderThumbProperty =
            DependencyProperty.Register("CurrentTickUnderThumb", typeof(double), typeof(BinauralPositionControl),
                new PropertyMetadata(double.NaN));

        public double CurrentTickUnderThumb
        {
            get { return (double)GetValue(BinauralPositionControl.CurrentTickUnderThumbProperty); }
            set { SetValue(BinauralPositionControl.CurrentTickUnderThumbProperty, value); }
        }

        /// <summary>
        /// Refreshes the tick under the thumb. When the pointer arrives with the left button
        /// already held, a synthetic MouseLeftButtonDown is raised on the thumb, so the thumb
        /// receives a press even though the button went down somewhere else.
        /// </summary>
        private void OnThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            this.OnPropertyChanged(nameof(TickDataUnderThumb));

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                MouseButtonEventArgs args = new(e.MouseDevice, e.Timestamp, MouseButton.Left)
                    { RoutedEvent = MouseLeftButtonDownEvent };
                if (sender is Thumb thumb)
                    thumb.RaiseEvent(args);
            }
        }

        /// <summary>
        /// True only while OnLoaded sets the slider's starting position; OnSlider_ValueChanged
        /// ignores changes during that time.
        /// </summary>
        private bool _inOnLoaded;

        /// <summary>
        /// Keeps the begin and end commands paired: one of each per sequence, however many value
        /// changes happen in between.
        /// </summary>
        private bool _insideAdjustmentSequence;

        /// <summary>
        /// Every slider change outside OnLoaded, including the jump made in
        /// OnLayoutRoot_GotMouseCapture, is routed into ProcessNewThumbPosition.
        /// </summary>
        private void OnSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_inOnLoaded)
                return;

            _slider.Value = e.NewValue;

            this.ProcessNewThumbPosition();
        }

        /// <summary>
        /// First counts the sides that are enabled, supported and current. When both count and
        /// their values differ, both are set to the tick nearest the thumb. Otherwise, a thumb
        /// strictly between two ticks moves only a side whose value lies outside that bracket,
        /// pulling it to the nearer bracket end. A thumb exactly on a tick sets both sides to that
        /// tick, and an out-of-range thumb changes nothing.
        /// </summary>
        private void ProcessNewThumbPosition()
        {
            this.OnPropertyChanged(nameof(TickDataUnderThumb));

            var checker = 0;
            if (this.LeftIsEnabled && this.SideSupported.IsSideIncluded(FittingSide.Left) &&
                this.CurrentSide.IsSideIncluded(FittingSide.Left))
                checker++;
            if (this.RightIsEnabled && this.SideSupported.IsSideIncluded(FittingSide.Right) &&
                this.CurrentSide.IsSideIncluded(FittingSide.Right))
                checker++;
            // Example: LeftValue 1, RightValue 3 and a slider at 2.4 send both sides to tick 2.
            if (checker == 2 && this.LeftValue != this.RightValue)
            {
                var closestTick = this.GetClosestTick(_slider.Value);
                if (!double.IsNaN(closestTick))
                {
                    this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Left, closestTick);
                    this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Right, closestTick);
                }

                return;
            }

            // Example with Ticks 0 to 4 and a slider at 2.4: the bracket is 2 and 3. LeftValue 0
            // becomes 2, LeftValue 4 becomes 3, and LeftValue 2 or 3 is left alone. The
            // out-of-range flag is not needed here, because idx stays -1 in that case.
            if (GetSurroundingTickValues(_slider.Value, out var aboveVal, out var belowVal, out int idx, out bool discard))
            {
                if (this.LeftValue != aboveVal && this.LeftValue != belowVal)
                {
                    if (this.LeftValue < belowVal)
                        this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Left, belowVal);
                    else if (this.LeftValue > aboveVal) this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Left, aboveVal);
                }

                if (this.RightValue != aboveVal && this.RightValue != belowVal)
                {
                    if (this.RightValue < belowVal)
                        this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Right, belowVal);
                    else if (this.RightValue > aboveVal)
                        this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Right, aboveVal);
                }
            }
            else if (idx >= 0)
            {
                // Only a direct hit reaches this point, so the slider value equals a whole tick
                // and passes the fraction check in SetValueIfSideIsCurrentAndEnabled.
                this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Left, _slider.Value);
                this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Right, _slider.Value);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for a value with a fractional part, such as 2.5. A
        /// side's command runs only when the side is current, supported and enabled, has a command,
        /// and its value differs from newValue. NaN in leftRight or rightRight marks "nothing to
        /// send". The new value goes to the command as its parameter; LeftValue and RightValue are
        /// not written here.
        /// </summary>
        private void SetValueIfSideIsCurrentAndEnabled(FittingSide side, double newValue)
        {
            if (newValue - (int)newValue != 0)
                throw new InvalidOperationException();

            var leftRight = double.NaN;
            var rightRight = double.NaN;
            switch (side)
            {
                case FittingSide.Right:
                    if (this.CurrentSide.IsSideIncluded(FittingSide.Right) &&
                        this.SideSupported.IsSideIncluded(FittingSide.Right) && this.RightIsEnabled &&
                        this.RightValueChanged != null && this.RightValue != newValue)
                        rightRight = newValue;
                    break;
                case FittingSide.Left:
                    if (this.CurrentSide.IsSideIncluded(FittingSide.Left) &&
                        this.SideSupported.IsSideIncluded(FittingSide.Left) && this.LeftIsEnabled &&
                        this.LeftValueChanged != null && this.LeftValue != newValue)
                        leftRight = newValue;
                    break;
            }

            // The sequence is opened before any command runs, so Begins always precedes the value
            // commands. Without capture, the end is queued at Background priority and runs after
            // pending dispatcher work, closing the sequence of a one-off change. During a drag the
            // end waits for LostMouseCapture. Extra queued ends do nothing, because
            // EndAdjustmentSequenceIfNecessary checks the flag.
            if (!double.IsNaN(leftRight) || !double.IsNaN(rightRight))
            {
                this.BeginAdjustmentSequenceIfNecessary();
                if (!double.IsNaN(leftRight))
                    this.LeftValueChanged.Execute(leftRight);
                if (!double.IsNaN(rightRight))
                    this.RightValueChanged.Execute(rightRight);

                if (!this.HasCapture)
                    this.Dispatcher.BeginInvoke(new Action(EndAdjustmentSequenceIfNecessary),
                        DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The sequence is opened before any value changes. The slider then jumps to a tick whose
        /// hit window contains the pointer, which runs ProcessNewThumbPosition through
        /// ValueChanged.
        /// </summary>
        private void OnLayoutRoot_GotMouseCapture(object sender, MouseEventArgs e)
        {
            this.HasCapture = true;
            this.BeginAdjustmentSequenceIfNecessary();
            var tmv = this.TickMarkValueDirectlyUnderMouse(0.0);
            if (!double.IsNaN(tmv))
                _slider.Value = tmv;
        }

        /// <summary>
        /// Order matters here. The final placement runs while HasCapture is still true, so it
        /// queues no sequence end. Once HasCapture is cleared, the sequence is ended directly.
        /// </summary>
        private void OnLayoutRoot_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this.ProcessFinalPlacement();
            this.HasCapture = false;
            this.EndAdjustmentSequenceIfNecessary();
        }

        private void BeginAdjustmentSequenceIfNecessary()
        {
            if (!_insideAdjustmentSequence)
            {
                _insideAdjustmentSequence = true;
                if (this.AdjustmentSequenceBegins != null)
                    this.AdjustmentSequenceBegins.Execute(null);
            }
        }

        /// <summary>
        /// Does nothing while capture is held, so a queued end that arrives mid-drag is ignored.
        /// </summary>
        private void EndAdjustmentSequenceIfNecessary()
        {
            if (_insideAdjustmentSequence && !this.HasCapture)
            {
                _insideAdjustmentSequence = false;
                if (this.AdjustmentSequenceEnds != null)
                    this.AdjustmentSequenceEnds.Execute(null);
            }
        }

        /// <summary>
        /// Returns true only when val lies strictly between two ticks, which are returned in
        /// belowVal and aboveVal. A direct hit returns false with its index in idxDirectHit. A
        /// value outside the range returns false with outOfRange set, while belowVal and aboveVal
        /// still hold the range ends. Example: Ticks {0,1,2,3} and val 1.5 give below 1, above 2
        /// and true; val 2 gives false and index 2.
        /// </summary>
        private bool GetSurroundingTickValues(double val, out double aboveVal, out double belowVal, out int idxDirectHit,
            out bool outOfRange)
        {
            outOfRange = false;
            idxDirectHit = -1;
            try
            {
                aboveVal = this.Ticks[this.Ticks.Count - 1];
                belowVal = this.Ticks[0];
                if (val < belowVal || val > aboveVal)
                {
                    outOfRange = true;
                    return false;
                }

                if (val == belowVal)
                {
                    idxDirectHit = 0;
                    return false;
                }

                if (val == aboveVal)
                {
                    idxDirectHit = this.Ticks.Count - 1;
                    return false;
                }

                // With exactly two ticks and val strictly inside, the bracket is just the two ends
                // already assigned.
                if (this.Ticks.Count == 2)
                    return true;
                // Walks up from the second tick, raising belowVal past each tick below val until a
                // tick above val closes the bracket.
                for (var idx = 1; idx < this.Ticks.Count; ++idx)
                {
                    if (this.Ticks[idx] == val)
                    {
                        idxDirectHit = idx;
                        return false;
                    }

                    if (this.Ticks[idx] > val)
                    {
                        aboveVal = this.Ticks[idx];
                        return true;
                    }

                    belowVal = this.Ticks[idx];
                }
            }
            catch
            {
            }

            // Reached when indexing throws, for example on an empty Ticks. The result is NaN
            // bounds with outOfRange set.
            outOfRange = true;
            aboveVal = double.NaN;
            belowVal = double.NaN;
            return false;
        }

        /// <summary>
        /// A linear scan over Ticks. The strict &lt; keeps the first of two equally close ticks, so
        /// 2.5 between 2 and 3 gives 2. A null or empty Ticks gives NaN.
        /// </summary>
        private double GetClosestTick(double val)
        {
            if (this.Ticks == null)
                return double.NaN;
            var minDist = double.MaxValue;
            var closest = double.NaN;
            foreach (var tick in this.Ticks)
            {
                var dist = Math.Abs(tick - val);
                if (dist < minDist)
                {
                    minDist = dist;
                    closest = tick;
                }
            }

            return closest;
        }

        /// <summary>
        /// On release, both sides are snapped to the tick nearest the thumb. Each side still passes
        /// through the checks in SetValueIfSideIsCurrentAndEnabled, so a side that is already there
        /// issues no command.
        /// </summary>
        private void ProcessFinalPlacement()
        {
            var closestTick = this.GetClosestTick(_slider.Value);
            if (!double.IsNaN(closestTick))
            {
                this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Left, closestTick);
                this.SetValueIfSideIsCurrentAndEnabled(FittingSide.Right, closestTick);
            }
        }

        /// <summary>
        /// Reads the pointer relative to the slider and returns the first tick, in list order,
        /// whose window along the axis contains it. The window runs from TickPositionPix + buffer
        /// to TickPositionPix + ReservedSpace - buffer, with the buffer clamped to between 0 and
        /// half the reserved space. Example: a tick at 50, ReservedSpace 20 and buffer 0 give a
        /// window of 50 to 70, so a pointer at 62 hits it. A buffer of 5 narrows the window to 55
        /// to 65. Returns NaN when no window matches or an exception occurs.
        /// </summary>
        private double TickMarkValueDirectlyUnderMouse(double bufferToIgnore)
        {
            bufferToIgnore = Math.Max(0.0, Math.Min(bufferToIgnore, this.ReservedSpace / 2.0));

            try
            {
                var pos = Mouse.GetPosition(_slider);
                var axisPos = this.Orientation == Orientation.Horizontal ? pos.X : pos.Y;
                foreach (var tickData in this.TickDataList)
                {
                    var bottomPos = tickData.TickPositionPix + bufferToIgnore;
                    var topPos = bottomPos + this.ReservedSpace - bufferToIgnore * 2.0;
                    if (axisPos >= bottomPos && axisPos <= topPos)
                        return tickData.TickValue;
                }
            }
            catch
            {
            }

            return double.NaN;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. CallerMemberName supplies the calling
        /// member's name when the argument is omitted, though the calls in this class pass it
        /// explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string property = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
