/*
 * A user control that maps positions on one of two sliders, chosen by SliderOrientation, to
 * entries in a Ticks list. Each slider value is an index into that list. Replacing Ticks or
 * switching orientation recalculates the range and the current tick. Moving the slider moves the
 * Selected flag between ticks and runs ValueChangedCommand with the new tick, either immediately
 * or, for ticks that defer, when the thumb drag ends. Layout values and the shaded bar between the
 * home tick and the current position are plain getters, so they are announced through
 * INotifyPropertyChanged whenever their inputs change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public partial class SliderControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The tick matching the slider position; null when Ticks is null or empty.
        /// </summary>
        private SliderTickData? _currentTick;

        /// <summary>
        /// Set by a slider move, and cleared by drag completion or by CalculateTickInfo.
        /// </summary>
        private bool _valueChanged;
        /// <summary>
        /// True only between the thumb's DragStarted and DragCompleted.
        /// </summary>
        private bool _dragStarted;

        public SliderControl()
        {
            // CalcUIElements only raises PropertyChanged, and nothing can have subscribed yet, so
            // this call has no effect before InitializeComponent creates the sliders.
            CalcUIElements();
            InitializeComponent();
            Loaded += SliderControl_Loaded;
        }

        private void SliderControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The shaded-bar getters read CurrentSlider and Ticks, so they are announced again
            // once the control has loaded.
            OnPropertyChanged("ShadedBarHeight");
            OnPropertyChanged("ShadedBarColor");
            OnPropertyChanged("ShadedBarY");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Ticks
        public List<SliderTickData>? Ticks
        {
            get { return (List<SliderTickData>?)GetValue(TicksProperty); }
            set { SetValue(TicksProperty, value); }
        }

        /// <summary>
        /// Only assigning a different list triggers recalculation; adding items to or removing them
        /// from the same List instance raises no callback.
        /// </summary>
        public static readonly DependencyProperty TicksProperty =
            DependencyProperty.Register("Ticks", typeof(List<SliderTickData>), typeof(SliderControl),
            new PropertyMetadata((o, e) =>
            {
                (o as SliderControl).CalculateTickInfo();
            }));
        #endregion Ticks

        #region SliderOrientation
        public Orientation SliderOrientation
        {
            get { return (Orientation)GetValue(SliderOrientationProperty); }
            set { SetValue(SliderOrientationProperty, value); }
        }

        /// <summary>
        /// Switching orientation re-runs CalculateTickInfo so the newly chosen slider gets the
        /// range, value and visibility.
        /// </summary>
        public static readonly DependencyProperty SliderOrientationProperty =
            DependencyProperty.Register("SliderOrientation", typeof(Orientation), typeof(SliderControl),
            new PropertyMetadata(Orientation.Vertical, (o, e) =>
            {
                (o as SliderControl).CalculateTickInfo();
            }));
        #endregion SliderOrientation


        #region SliderTickData

        public SliderTickData? CurrentTick
        {
            get { return _currentTick; }
            set
            {
                _currentTick = value;
                OnPropertyChanged("CurrentTick");
            }
        }
        #endregion

        #region Slider Calculations
        /// <summary>
        /// Index of the last tick, that is Ticks.Count - 1, or 0 without ticks; SliderHeight also
        /// uses it.
        /// </summary>
        public double Maximum
        {
            get;
            private set;
        }

        private void CalculateTickInfo()
        {
            if (Ticks != null && Ticks.Count > 0)
            {
                Maximum = Ticks.Count - 1;

                // The first tick flagged Selected wins, and any later flagged ticks keep their
                // flag. If none is flagged, the first tick becomes current without being marked
                // Selected.
                CurrentTick = Ticks.FirstOrDefault(t => t.Selected);
                if (CurrentTick == null)
                {
                    CurrentTick = Ticks[0];
                }
                // Widening Maximum before setting Value keeps the new index from being clamped by
                // a smaller old range. For example, with an old Maximum of 2 and the selected tick
                // at index 4, Maximum becomes 4 and Value 4 is kept; the exact range is assigned
                // just below.
                CurrentSlider.Maximum = Math.Max(CurrentSlider.Maximum, Maximum);
                CurrentSlider.Value = Ticks.IndexOf(CurrentTick);

                CurrentSlider.Visibility = Visibility.Visible;
            }
            else
            {
                // With no ticks the slider is reset to 0 and Hidden, which keeps its layout space.
                CurrentTick = null;
                Maximum = 0;
                CurrentSlider.Value = 0;
                CurrentSlider.Visibility = Visibility.Hidden;
            }

            CurrentSlider.Minimum = 0;
            CurrentSlider.Maximum = Maximum;

            OnPropertyChanged("SliderHeight");

            // Cleared so that a later DragCompleted does not run the command just because of this
            // recalculation.
            _valueChanged = false;

            OnPropertyChanged("ShadedBarHeight");
            OnPropertyChanged("ShadedBarColor");
            OnPropertyChanged("ShadedBarY");
        }
        #endregion

        #region ThumbDiameter

        public double ThumbDiameter
        {
            get { return (double)GetValue(ThumbDiameterProperty); }
            set { SetValue(ThumbDiameterProperty, value); }
        }

        public static readonly DependencyProperty ThumbDiameterProperty =
            DependencyProperty.Register("ThumbDiameter", typeof(double), typeof(SliderControl),
            new PropertyMetadata(24.0d, (o, e) =>
            {
                (o as SliderControl).CalcUIElements();
            }));
        #endregion ThumbDiameter

        #region GapBetweenTicks

        public double GapBetweenTicks
        {
            get { return (double)GetValue(GapBetweenTicksProperty); }
            set { SetValue(GapBetweenTicksProperty, value); }
        }

        public static readonly DependencyProperty GapBetweenTicksProperty =
            DependencyProperty.Register("GapBetweenTicks", typeof(double), typeof(SliderControl),
            new PropertyMetadata(12.0d, (o, e) =>
            {
                (o as SliderControl).CalcUIElements();
            }));

        #endregion GapBetweenTicks

        #region TickMarkWidth

        public double TickMarkWidth
        {
            get { return (double)GetValue(TickMarkWidthProperty); }
            set { SetValue(TickMarkWidthProperty, value); }
        }

        public static readonly DependencyProperty TickMarkWidthProperty =
            DependencyProperty.Register("TickMarkWidth", typeof(double), typeof(SliderControl),
            new PropertyMetadata(22.0d, (o, e) =>
            {
                (o as SliderControl).CalcUIElements();
            }));
        #endregion TickMarkWidth

        #region Slider calculations

        public double SliderHeight
        {
            get
            {
                // One gap per step plus a full thumb; for example, 5 ticks with the defaults give
                // 4 * 12 + 24 = 72.
                return (Maximum * GapBetweenTicks) + ThumbDiameter;
            }
        }

        public double ThumbWidth
        {
            get
            {
                // The thumb is 12 wider than its diameter, so 36 with the default.
                return ThumbDiameter + 12;
            }
        }

        private void CalcUIElements()
        {
            OnPropertyChanged("SliderHeight");
            OnPropertyChanged("ThumbWidth");
            OnPropertyChanged("ShadedBarHeight");
            OnPropertyChanged("ShadedBarColor");
            OnPropertyChanged("ShadedBarY");
        }

        #endregion

        #region ValueChangedCommand

        public ICommand? ValueChangedCommand
        {
            get { return (ICommand?)GetValue(ValueChangedCommandProperty); }
            set { SetValue(ValueChangedCommandProperty, value); }
        }

        public static readonly DependencyProperty ValueChangedCommandProperty =
            DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(SliderControl));
        #endregion ValueChangedCommand

        #region Slider events
        private void Slider_ValueChanged(object? sender, RoutedPropertyChangedEventArgs<double>? e)
        {
            // Ignored until CalculateTickInfo has chosen a current tick. The new value is
            // truncated to an int and used directly as the list index.
            if (Ticks != null && CurrentTick != null)
            {
                // Deselect the current tick
                CurrentTick.Selected = false;

                // Flag value changed
                _valueChanged = true;

                // Change the tick, set as selected
                CurrentTick = Ticks[(int)e.NewValue];
                CurrentTick.Selected = true;

                // The command runs at once unless the new tick defers to drag release and a thumb
                // drag is in progress. Any change made outside a thumb drag runs it immediately.
                if (!CurrentTick.SelectOnDragReleaseOnly || !_dragStarted)
                {
                    // Execute the command
                    if (ValueChangedCommand != null)
                    {
                        ValueChangedCommand.Execute(CurrentTick);
                    }
                }

                OnPropertyChanged("ShadedBarHeight");
                OnPropertyChanged("ShadedBarColor");
                OnPropertyChanged("ShadedBarY");
            }
        }

        private void Thumb_DragStarted(object? sender, DragStartedEventArgs? e)
        {
            _dragStarted = true;
        }

        private void Thumb_DragCompleted(object? sender, DragCompletedEventArgs? e)
        {
            // Only the tick under the thumb at release decides. If that tick does not defer, its
            // command already ran during the drag, so nothing runs here.
            if (_valueChanged)
            {
                _valueChanged = false;
                if (CurrentTick.SelectOnDragReleaseOnly && ValueChangedCommand != null)
                {
                    ValueChangedCommand.Execute(CurrentTick);
                }
            }
            _dragStarted = false;
        }
        #endregion Slider events

        #region ArrowColor
        public Color ArrowColor
        {
            get { return (Color)GetValue(ArrowColorProperty); }
            set { SetValue(ArrowColorProperty, value); }
        }


        /// <summary>
        /// A change re-announces ShadedBarColor to bindings.
        /// </summary>
        public static readonly DependencyProperty ArrowColorProperty =
            DependencyProperty.Register("ArrowColor", typeof(Color), typeof(SliderControl),
            new PropertyMetadata(Color.FromArgb(255, 33, 121, 188), (o, e) =>
            {
                (o as SliderControl).OnPropertyChanged("ShadedBarColor");
            }));
        #endregion ArrowColor

        #region Shaded Bar calculations
        public Color ShadedBarColor
        {
            get
            {
                // Both colors are translucent at alpha 64. The one used at or above the home index
                // matches ArrowColor's default, and the other marks positions below home.
                if (CurrentSlider.Value < HomeIndex)
                {
                    return Color.FromArgb(64, 154, 22, 19);
                }
                else
                {
                    return Color.FromArgb(64, 33, 121, 188);
                }
            }
        }

        public double ShadedBarHeight
        {
            get
            {
                // Without a Home tick there is no bar.
                if (Ticks == null || !Ticks.Any(t => t.Home))
                {
                    return 0;
                }

                // One gap per index between home and the current value; for example, home at 2,
                // value 5 and gap 12 give 3 * 12 = 36.
                return Math.Abs(CurrentSlider.Value - HomeIndex) * GapBetweenTicks;
            }
        }

        public double ShadedBarY
        {
            get
            {
                // The bar either starts at the home position or ends there, depending on which
                // side of home the value lies. The vertical and horizontal cases compare in
                // opposite directions.
                if (SliderOrientation == Orientation.Vertical)
                {
                    if (CurrentSlider.Value < HomeIndex)
                    {
                        return HomeY;
                    }
                    else
                    {
                        return HomeY - ShadedBarHeight;
                    }
                }
                else
                {
                    if (CurrentSlider.Value > HomeIndex)
                    {
                        // Right of horizontal home tick
                        return HomeY;
                    }
                    else
                    {
                        return HomeY - ShadedBarHeight;
                    }
                }
            }
        }

        private double HomeY
        {
            get
            {
                if (Ticks == null || !Ticks.Any(t => t.Home))
                {
                    return 0;
                }

                // Center of the home tick: its index times the gap plus half the thumb. With the
                // defaults, index 2 gives 2 * 12 + 12 = 36.
                return (Ticks.IndexOf(Ticks.First(t => t.Home)) * GapBetweenTicks) + (ThumbDiameter / 2.0);
            }
        }

        private int HomeIndex
        {
            get
            {
                if (Ticks == null || !Ticks.Any(t => t.Home))
                {
                    return 0;
                }

                // The first tick marked Home counts. Without one this is 0, so the bar color
                // compares against index 0.
                return Ticks.IndexOf(Ticks.First(t => t.Home));
            }
        }

        private Slider CurrentSlider
        {
            get
            {
                // Every slider read and write in this class goes to the slider this picks, so the
                // other slider keeps its old state.
                return SliderOrientation == Orientation.Vertical ? VerticalSlider : HorizontalSlider;
            }
        }
        #endregion
    }
}
