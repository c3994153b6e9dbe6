/*
 * A user control that shows accordion sections through an inner itemsControl and exposes
 * templates, highlight settings and an optional ItemsSource and ItemTemplate override as
 * dependency properties. The ItemsSource and ItemTemplate change callbacks push their values
 * straight onto itemsControl, while the other properties have no callbacks. A preview mouse-wheel
 * handler re-raises wheel input as a bubbling MouseWheel event from this control when an enclosing
 * ScrollViewer can scroll.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Controls.General.WPF;

public partial class AccordionControl : UserControl
{
    public AccordionControl()
    {
        // Must run first, because it creates itemsControl, which the ItemsSource and ItemTemplate
        // callbacks dereference.
        InitializeComponent();
    }

    /// <summary>
    /// Registered with no metadata, so the default is null and no callback runs on change;
    /// BodyTemplate works the same way.
    /// </summary>
    public static readonly DependencyProperty HeaderTemplateProperty =
        DependencyProperty.Register(
            "HeaderTemplate",
            typeof (DataTemplate),
            typeof (AccordionControl));

    public DataTemplate HeaderTemplate
    {
        get => (DataTemplate)GetValue(HeaderTemplateProperty);
        set => SetValue(HeaderTemplateProperty, value);
    }

    public static readonly DependencyProperty BodyTemplateProperty =
        DependencyProperty.Register(
            "BodyTemplate",
            typeof(DataTemplate),
            typeof(AccordionControl));
    
    public DataTemplate BodyTemplate
    {
        get => (DataTemplate)GetValue(BodyTemplateProperty);
        set => SetValue(BodyTemplateProperty, value);
    }

    private void ExpanderContentScrollView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Looks up the nearest ScrollViewer above this control. When there is none, or its
        // ScrollableHeight is 0, the preview event is left untouched and wheel input goes on to
        // its original target.
        var parentScrollViewer = WPFUtilities.FindVisualAncestorByType<ScrollViewer>(this);
        if (parentScrollViewer != null && parentScrollViewer.ScrollableHeight > 0)
        {
            // we only want the bottom scrollview to raise mouse wheel events if it can actually scroll
            // otherwise it eats the mouse wheel events away from the scrollview
            e.Handled = true;
            // The new event copies the device, timestamp and delta, so a Delta of -120 stays -120.
            // It is raised as the bubbling MouseWheel event from this control so it travels up to
            // the enclosing ScrollViewer, while marking the preview handled keeps the paired
            // original from ordinary handlers.
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender
            };
            this.RaiseEvent(eventArg);
        }
    }

    /// <summary>
    /// With no metadata, this holds default(Color) until set, and AnimateHighlightedBorder holds
    /// false; no code here acts on either.
    /// </summary>
    public static readonly DependencyProperty HighlightBorderColorProperty =
        DependencyProperty.Register(
            "HighlightBorderColor",
            typeof(System.Windows.Media.Color),
            typeof(AccordionControl));

    public System.Windows.Media.Color HighlightBorderColor
    {
        get => (System.Windows.Media.Color)this.GetValue(HighlightBorderColorProperty);
        set => this.SetValue(HighlightBorderColorProperty, value);
    }

    public static readonly DependencyProperty AnimateHighlightedBorderProperty =
        DependencyProperty.Register(
            "AnimateHighlightedBorder",
            typeof(bool),
            typeof(AccordionControl));

    public bool AnimateHighlightedBorder
    {
        get => (bool)this.GetValue(AnimateHighlightedBorderProperty);
        set => this.SetValue(AnimateHighlightedBorderProperty, value);
    }

    /// <summary>
    /// The sections to show instead of the view model's Items (096's memories view hands its own); unset, the
    /// accordion shows Items.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            "ItemsSource",
            typeof(System.Collections.IEnumerable),
            typeof(AccordionControl),
            new PropertyMetadata(null, (d, e) => ((AccordionControl)d).itemsControl.ItemsSource = (System.Collections.IEnumerable)e.NewValue));

    public System.Collections.IEnumerable ItemsSource
    {
        get => (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// The template of a section instead of the accordion's own header and body.
    /// </summary>
    public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.Register(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(AccordionControl),
            new PropertyMetadata(null, (d, e) => ((AccordionControl)d).itemsControl.ItemTemplate = (DataTemplate)e.NewValue));

    /// <summary>
    /// These callbacks fire only when the value changes, so the null default never reaches
    /// itemsControl. Once set, the value is written as a local value on itemsControl and replaces
    /// whatever that property held before.
    /// </summary>
    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

}
