using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.UnhandledExceptions;

namespace ProFit.Framework.UnhandledExceptions;

/// <summary>
///     Interaction logic for ProFitExceptionView.xaml
/// </summary>
public partial class ProFitExceptionView
{
    /// <summary>
    ///     Expanded state of the lower section, bind to this to change the expanded state after window creation.
    /// </summary>
    public bool _isViewExpanded;

    /// <summary>
    ///     Initializes a new instance of the class.
    /// </summary>
    public ProFitExceptionView()
    {
        // Set before InitializeComponent so the size-related dependency properties already hold
        // the collapsed values when the XAML is loaded.
        IsViewExpanded = false;
        InitializeComponent();
        // Focus can only be given once the control is in the visual tree, hence the Loaded
        // handler.
        Loaded += ProFitExceptionWindow_Loaded;
    }

    /// <summary>
    ///     Handles the Loaded event of the ProFitExceptionWindow control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ProFitExceptionWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Puts keyboard focus on OK so Enter dismisses the view immediately.
        OKButton.Focus();
    }

    /// <summary>
    ///     Gets or sets the PerformClose property.
    /// </summary>
    public Action? PerformClose { get; set; }

    /// <summary>
    ///     Handles the KeyDown event of the Window control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        // F12 does not expand in place; it sets a flag and closes, leaving the caller to read the
        // flag and show the view again.
        if (e.Key == Key.F12)
        {
            ToggleExpansionAndRedisplay = true;
            PerformClose?.Invoke();
        }
    }

    /// <summary>
    ///     Gets or sets the ToggleExpansionAndRedisplay property.
    /// </summary>
    public bool ToggleExpansionAndRedisplay { get; set; }

    /// <summary>
    ///     Height of the lower section where the stack trace is shown.
    /// </summary>
    public GridLength LowerSectionHeight
    {
        get => (GridLength)GetValue(LowerSectionHeightProperty);
        set => SetValue(LowerSectionHeightProperty, value);
    }

    /// <summary>
    ///     Currently only appears to cause exceptions when it has a value, but is here in case the height needs a minimum value.
    /// </summary>
    public double LowerSectionMinHeight
    {
        get => (double)GetValue(LowerSectionMinHeightProperty);
        set => SetValue(LowerSectionMinHeightProperty, value);
    }

    /// <summary>
    ///     This is the width of the entire view, including borders.
    /// </summary>
    public double TopLevelWidth
    {
        get => (double)GetValue(TopLevelWidthProperty);
        set => SetValue(TopLevelWidthProperty, value);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the view is expanded.
    /// </summary>
    public bool IsViewExpanded
    {
        get => _isViewExpanded;
        set
        {
            _isViewExpanded = value;
            // Reads back through the property, which returns the field just assigned.
            if (IsViewExpanded)
            {
                // Expanded: the lower section takes the remaining space, at least 400 high, and
                // the width sizes to content.
                LowerSectionHeight = new GridLength(1, GridUnitType.Star);
                LowerSectionMinHeight = 400;
                TopLevelWidth = double.NaN; // Auto size width
            }
            else
            {
                // Collapsed: a zero star height hides the lower section and the width is fixed at
                // 650.
                LowerSectionHeight = new GridLength(0, GridUnitType.Star);
                LowerSectionMinHeight = 0;
                TopLevelWidth = 650.0;
            }
        }
    }

    /// <summary>
    ///     This shadows the default value of GridLength.Auto to try to prevent a hard-to-diagnose timing crash.
    /// </summary>
    public static readonly DependencyProperty LowerSectionHeightProperty = DependencyProperty.Register(nameof(LowerSectionHeight), typeof(GridLength), typeof(ProFitExceptionView), new FrameworkPropertyMetadata(new GridLength(0, GridUnitType.Star)));

    /// <summary>
    ///     Currently only appears to cause exceptions when it has a value, but is here in case the height needs a minimum value.
    /// </summary>
    public static readonly DependencyProperty LowerSectionMinHeightProperty = DependencyProperty.Register(nameof(LowerSectionMinHeight), typeof(double), typeof(ProFitExceptionView), new FrameworkPropertyMetadata(0.0));

    /// <summary>
    /// Default of 650 matches the collapsed width set by IsViewExpanded.
    /// </summary>
    public static readonly DependencyProperty TopLevelWidthProperty = DependencyProperty.Register(nameof(TopLevelWidth), typeof(double), typeof(ProFitExceptionView), new FrameworkPropertyMetadata(650.0));
}
