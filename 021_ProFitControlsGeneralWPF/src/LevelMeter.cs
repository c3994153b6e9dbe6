/*
 * A RangeBase that computes two values for its template. FillHeight is the pixel height of the
 * filled part of PART_Bar, in proportion to where Value lies between Minimum and Maximum. Labels
 * holds the tick values strictly between Minimum and Maximum. Steps and StepSize are two ways to
 * space the ticks, and setting either to nonzero resets the other to zero. Labels is rebuilt when
 * either of these or the range changes. FillHeight is recomputed when Value changes, on Loaded
 * when PART_Bar is fetched, and whenever the bar resizes, so it stays 0 until then.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;

namespace ProFit.Controls.General.WPF
{
    //
    // A control for displaying Audiogram levels.
    //
    [TemplatePart(Name = "PART_Bar", Type = typeof(FrameworkElement))]
    public class LevelMeter : RangeBase
    {
        /// <summary>
        /// Assigned only through the Bar property, so the SizeChanged subscription always follows
        /// the current part.
        /// </summary>
        private FrameworkElement _Bar;

        public static readonly DependencyProperty StepsProperty =
            DependencyProperty.Register("Steps", typeof(int), typeof(LevelMeter),
            new PropertyMetadata(0, OnStepsChanged));

        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register("StepSize", typeof(double), typeof(LevelMeter),
            new PropertyMetadata(0d, OnStepSizeChanged));

        public static readonly DependencyProperty FillBrushProperty =
          DependencyProperty.Register("FillBrush", typeof(Brush), typeof(LevelMeter),
          new PropertyMetadata(Brushes.Blue));

        public static readonly DependencyProperty LeftLabelsVisibleProperty =
          DependencyProperty.Register("LeftLabelsVisible", typeof(Visibility), typeof(LevelMeter),
          new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty RightLabelsVisibleProperty =
          DependencyProperty.Register("RightLabelsVisible", typeof(Visibility), typeof(LevelMeter),
          new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Only code in this assembly holding the key can write FillHeight; outside code gets the
        /// read-only FillHeightProperty.
        /// </summary>
        internal static readonly DependencyPropertyKey FillHeightKey =
           DependencyProperty.RegisterReadOnly("FillHeight", typeof(double), typeof(LevelMeter),
           new PropertyMetadata(0.0));

        public static readonly DependencyProperty FillHeightProperty =
            FillHeightKey.DependencyProperty;

        internal static readonly DependencyPropertyKey LabelsPropertyKey =
            DependencyProperty.RegisterReadOnly("Labels", typeof(ObservableCollection<double>), typeof(LevelMeter),
            new PropertyMetadata(new ObservableCollection<double>()));

        public static readonly DependencyProperty LabelsProperty =
            LabelsPropertyKey.DependencyProperty;

        public LevelMeter()
        {
            // The metadata default is a single collection shared by every LevelMeter. This gives
            // each instance its own list, which CalculatePositions clears and refills.
            SetValue(LabelsPropertyKey, new ObservableCollection<double>());
            // PART_Bar is looked up on Loaded, so before load Bar is null and FillHeight stays 0.
            Loaded += LevelMeter_Loaded;
        }

        public int Steps
        {
            get => (int)GetValue(StepsProperty);
            set => SetValue(StepsProperty, value);
        }

        public double StepSize
        {
            get => (double)GetValue(StepSizeProperty);
            set => SetValue(StepSizeProperty, value);
        }

        public Brush FillBrush
        {
            get => (Brush)GetValue(FillBrushProperty);
            set => SetValue(FillBrushProperty, value);
        }

        public Visibility LeftLabelsVisible
        {
            get => (Visibility)GetValue(LeftLabelsVisibleProperty);
            set => SetValue(LeftLabelsVisibleProperty, value);
        }

        public Visibility RightLabelsVisible
        {
            get => (Visibility)GetValue(RightLabelsVisibleProperty);
            set => SetValue(RightLabelsVisibleProperty, value);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            CalculateFillHeight(newValue);
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            // Labels depend on the range, so a new Minimum or Maximum rebuilds them.
            CalculatePositions(this);
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            CalculatePositions(this);
        }

        private static void OnStepsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting StepSize to 0 here runs OnStepSizeChanged. That leaves Steps alone because
            // the value is 0, but it recalculates once; the next line then recalculates with the
            // new Steps.
            if ((int)e.NewValue != 0)
                (d as LevelMeter).StepSize = 0;
            CalculatePositions(d as LevelMeter);
        }

        private static void OnStepSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Mirror of OnStepsChanged. A nonzero StepSize clears Steps, so only one spacing mode
            // is active.
            if ((double)e.NewValue != 0)
                (d as LevelMeter).Steps = 0;
            CalculatePositions(d as LevelMeter);
        }

        private void _Bar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // FillHeight is in pixels, so a resized bar needs it rescaled for the same Value.
            CalculateFillHeight(Value);
        }

        private void LevelMeter_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a PART_Bar in the template this yields null, and FillHeight is then never
            // computed.
            Bar = GetTemplateChild("PART_Bar") as FrameworkElement;
            CalculateFillHeight(Value);
        }

        public double FillHeight
        {
            get => (double)GetValue(FillHeightProperty);
            private set => SetValue(FillHeightKey, value);
        }

        public ObservableCollection<double> Labels
        {
            get => (ObservableCollection<double>)GetValue(LabelsProperty);
            private set => SetValue(LabelsProperty, value);
        }

        private FrameworkElement Bar
        {
            get => _Bar;
            set
            {
                // Unhooking the previous part stops a second Loaded from leaving two SizeChanged
                // handlers attached.
                if (_Bar != null)
                    _Bar.SizeChanged -= _Bar_SizeChanged;

                _Bar = value;

                if (_Bar != null)
                    _Bar.SizeChanged += _Bar_SizeChanged;
            }
        }

        private static void CalculatePositions(LevelMeter bar)
        {
            // if we only know how many steps we have, divide the range (max - min) by the number of steps and
            // get the step size out of it
            double range = bar.Maximum - bar.Minimum;

            // Cleared before the checks, so a configuration that returns early leaves Labels empty
            // instead of stale.
            bar.Labels.Clear();

            int steps;
            double stepSize;

            // Steps wins when above 1. Steps of 1 or less falls through to StepSize. For example,
            // range 0..100 with Steps 4 gives stepSize 25.
            if (bar.Steps > 1)
            {
                stepSize = range / bar.Steps;
                steps = bar.Steps;
            }
            else if ((bar.StepSize > 0) && (bar.StepSize < range))
            {
                // otherwise the step size tells us how wide the steps are 
                stepSize = bar.StepSize;
                // The cast truncates. For example, StepSize 20 over 0..100 gives 5 steps, and the
                // loop then adds 80, 60, 40 and 20. A StepSize of 0, a negative one, or one at
                // least as large as the range gives no labels.
                steps = (int)(range / bar.StepSize);
            }
            else
                return;         // nothing to do here :(

            // we start from the top and move back down to zero
            // Note that the bottom label is not included as it is also included
            // in the left labels and this prevents double-rendering the right side labels
            for (int i = steps - 1; i > 0; i--)
            {
                // calculate the new value and add this to our list
                bar.Labels.Add(bar.Minimum + ((double)i * stepSize));
            }
        }

        /// <summary>
        /// Scales Value from range units to pixels. For example, Minimum 0, Maximum 100, bar height
        /// 200 and Value 30 give a ratio of 2 and a FillHeight of 60. Math.Max keeps the result
        /// from going below 0.
        /// </summary>
        private void CalculateFillHeight(double newValue)
        {
            if (Bar != null)
            {
                var range = Maximum - Minimum;
                var ratio = Bar.ActualHeight / range;
                FillHeight = Math.Max(0, ratio * (newValue - Minimum));
            }
        }
    }
}
