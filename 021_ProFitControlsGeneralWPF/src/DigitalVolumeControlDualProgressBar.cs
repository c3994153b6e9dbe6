using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF;

//
// DigitalVolumeControlDualProgressBar
//

/// <summary>
/// DualProgressBar with an indicator for what part of the scale is being displayed in normal font. It has
/// selection range as styling property (the DualProgressBar can be used as a general control). 
/// </summary>
[TemplatePart(Name = "PART_SelectionRange", Type = typeof(FrameworkElement))]
public class DigitalVolumeControlDualProgressBar : DualProgressBar
{
    public static readonly DependencyProperty SelectionRangeMinimumProperty = 
        DependencyProperty.Register("SelectionRangeMinimum", typeof(int), typeof(DigitalVolumeControlDualProgressBar),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        OnSelectionRangeMinimumChanged, CoerceSelectionRangeValue));

    /// <summary>
    /// Raised when the value of the SelectionRangeMinimum property has changed.
    /// </summary>
    public static readonly RoutedEvent SelectionRangeMinimumChangedEvent = 
        EventManager.RegisterRoutedEvent("SelectionRangeMinimumChanged", RoutingStrategy.Bubble, 
        typeof(RoutedPropertyChangedEventHandler<int>), typeof(ThermometersDualProgressBar));

    public static readonly DependencyProperty SelectionRangeMaximumProperty =
        DependencyProperty.Register("SelectionRangeMaximum", typeof(int), typeof(DigitalVolumeControlDualProgressBar),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        OnSelectionRangeMaximumChanged, CoerceSelectionRangeValue));

    /// <summary>
    /// Raised when the value of the SelectionRangeMaximum property has changed.
    /// </summary>
    public static readonly RoutedEvent SelectionRangeMaximumChangedEvent =
        EventManager.RegisterRoutedEvent("SelectionRangeMaximumChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<int>), typeof(ThermometersDualProgressBar));

    /// <summary>
    /// Selection range brush. Used for selection range indicator.
    /// </summary>
    public static readonly DependencyProperty SelectionRangeBrushProperty =
        DependencyProperty.Register("SelectionRangeBrush", typeof(Brush), typeof(DigitalVolumeControlDualProgressBar),
        new FrameworkPropertyMetadata(null, OnSelectionRangeBrushChanged));

    private FrameworkElement? _selectionRange;

    /// <summary>
    /// Gets or sets the selection range minimum. 
    /// </summary>
    public int SelectionRangeMinimum
    {
        get => Convert.ToInt32(GetValue(SelectionRangeMinimumProperty), CultureInfo.InvariantCulture);
        set => SetValue(SelectionRangeMinimumProperty, value);
    }

    /// <summary>
    /// Handles changes to the SelectionRangeMinimum property.
    /// </summary>
    private static void OnSelectionRangeMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DigitalVolumeControlDualProgressBar)d).OnSelectionRangeMinimumChanged((int)e.OldValue, (int)e.NewValue);
    }

    /// <summary>
    /// Provides derived classes an opportunity to handle changes to the SelectionRangeMinimum property.
    /// </summary>
    protected virtual void OnSelectionRangeMinimumChanged(int oldValue, int newValue)
    {
        // Handlers run before the indicator margins are recomputed.
        var args = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue) { RoutedEvent = SelectionRangeMinimumChangedEvent };
        RaiseEvent(args);
        RefreshSelectionRange();
    }

    /// <summary>
    /// Raised when the value of the SelectionRangeMinimum has changed.
    /// </summary>
    public event RoutedEventHandler SelectionRangeMinimumChanged
    {
        add { AddHandler(SelectionRangeMinimumChangedEvent, value); }
        remove { RemoveHandler(SelectionRangeMinimumChangedEvent, value); }
    }

    /// <summary>
    /// Gets or sets the selection range maximum. 
    /// </summary>
    public int SelectionRangeMaximum
    {
        get => Convert.ToInt32(GetValue(SelectionRangeMaximumProperty), CultureInfo.InvariantCulture);
        set => SetValue(SelectionRangeMaximumProperty, value);
    }


    /// <summary>
    /// Handles changes to the SelectionRangeMaximum property.
    /// </summary>
    private static void OnSelectionRangeMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DigitalVolumeControlDualProgressBar)d).OnSelectionRangeMaximumChanged((int)e.OldValue, (int)e.NewValue);
    }

    /// <summary>
    /// Provides derived classes an opportunity to handle changes to the SelectionRangeMaximum property.
    /// </summary>
    protected virtual void OnSelectionRangeMaximumChanged(int oldValue, int newValue)
    {
        var args = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue) { RoutedEvent = SelectionRangeMaximumChangedEvent };
        RaiseEvent(args);
        RefreshSelectionRange();
    }

    /// <summary>
    /// Raised when the value of the SelectionRangeMaximum has changed.
    /// </summary>
    public event RoutedEventHandler SelectionRangeMaximumChanged
    {
        add { AddHandler(SelectionRangeMaximumChangedEvent, value); }
        remove { RemoveHandler(SelectionRangeMaximumChangedEvent, value); }
    }

    /// <summary>
    /// Gets or sets SelectionRange indicator brush.
    /// </summary>
    public Brush SelectionRangeBrush
    {
        get => (Brush)GetValue(SelectionRangeBrushProperty);
        set => SetValue(SelectionRangeBrushProperty, value);
    }

    /// <summary>
    /// A brush change leaves the margins as they are, so no refresh happens here.
    /// </summary>
    private static void OnSelectionRangeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DigitalVolumeControlDualProgressBar)d).OnSelectionRangeBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
    }

    /// <summary>
    /// Provides derived classes an opportunity to handle changes to the SelectionRangeBrush property.
    /// </summary>
    protected virtual void OnSelectionRangeBrushChanged(Brush oldValue, Brush newValue)
    {
    }

    /// <summary>
    /// Coerce SelectionRange values within minimum maximum boundaries.
    /// </summary>
    private static object CoerceSelectionRangeValue(DependencyObject d, object value)
    {
        // One coercion callback serves both properties and reads the bar's own bounds at the time
        // of the call.
        var rangeBase = (RangeBase)d;

        double minimum = rangeBase.Minimum;
        double newValueRaw = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        if (newValueRaw < minimum)
        {
            // The bound is cast to int because the properties are int-typed, so a fractional bound
            // is truncated toward zero.
            return (int)minimum;
        }

        double maximum = rangeBase.Maximum;
        if (newValueRaw > maximum)
        {
            return (int)maximum;
        }

        // An in-range value is returned unchanged.
        return value;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // This is null when the template lacks the part or the part is not a FrameworkElement.
        // Refreshing then only coerces the values.
        _selectionRange = GetTemplateChild("PART_SelectionRange") as FrameworkElement;
    }

    /// <summary>
    /// A new bound can leave the selection out of range and changes every offset fraction, so the
    /// selection is refreshed.
    /// </summary>
    protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
    {
        base.OnMinimumChanged(oldMinimum, newMinimum);
        RefreshSelectionRange();
    }

    protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
    {
        base.OnMaximumChanged(oldMaximum, newMaximum);
        RefreshSelectionRange();
    }

    /// <summary>
    /// A size change alters the pixel margins even when no value changes.
    /// </summary>
    protected override void OnTrackSizeChanged()
    {
        RefreshSelectionRange();
    }

    /// <summary>
    /// Refreshes the selection range indicator position.
    /// </summary>
    private void RefreshSelectionRange()
    {
        // Make sure valid selection range is maintained
        CoerceValue(SelectionRangeMinimumProperty);
        // Both values are coerced again against the current Minimum and Maximum, since the bounds
        // may have moved after the values were stored. If either value changes here, its change
        // callback raises the event and re-enters this method. That second pass finds both values
        // already in range.
        CoerceValue(SelectionRangeMaximumProperty);

        // Before a template provides the track and the part, there is nothing to size, though the
        // values above are still coerced.
        if (Track is not null)
        {
            double min = Minimum;
            double max = Maximum;
            if (_selectionRange is not null)
            {
                // Offsets are fractions of the scale cut off each end. For example, with Minimum
                // 0, Maximum 100, SelectionRangeMinimum 20 and SelectionRangeMaximum 70, the
                // offsets are 0.2 and 0.3. On a 200-pixel track that gives margins of 40 and 60,
                // leaving 100 pixels for the indicator. An endpoint sitting exactly on its bound
                // gives an offset of 0.
                var minimumValueOffset = SelectionRangeMinimum == min ? 0.0 : (SelectionRangeMinimum - min) / (max - min);
                var maximumValueOffset = SelectionRangeMaximum == max ? 0.0 : (max - SelectionRangeMaximum) / (max - min);

                if (Orientation == Orientation.Horizontal)
                {
                    _selectionRange.Margin = new Thickness(minimumValueOffset * Track.ActualWidth, 0, maximumValueOffset * Track.ActualWidth, 0);
                }
                else
                {
                    // Vertically the scale runs bottom to top, so the minimum offset becomes the
                    // bottom margin and the maximum offset the top margin.
                    _selectionRange.Margin = new Thickness(0, maximumValueOffset * Track.ActualHeight, 0, minimumValueOffset * Track.ActualHeight);
                }
            }
        }
    }
}
