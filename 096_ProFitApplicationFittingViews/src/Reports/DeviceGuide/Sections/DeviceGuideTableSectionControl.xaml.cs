using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
using ProFit.Controls.General.WPF;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections;

/// <summary>
/// UserControl for displaying a table of device-guide data in Profit, such as what is displayed in Configuration Panel, Wireless Accessories, 
/// or Indicators sections.We expect usage to be somewhat as follows within a ViewModel/Model/View :
/// the Model layout will be parsed and fed into a viewmodel.that viewmodel has an "itemssource" type ViewModel which is data-bound 
///  into this View datacontext, and the data context is used to present the view's contents.
/// </summary>
public partial class DeviceGuideTableSectionControl : UserControl
{
    /// <summary>
    /// Header text shown above the table.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(DeviceGuideTableSectionControl));

    /// <summary>
    /// Optional text with two styles shown with the table; it may be null.
    /// </summary>
    public static readonly DependencyProperty DualStyleTextProperty = DependencyProperty.Register(nameof(DualStyleText), typeof(DualStyleTextBlockViewModel), typeof(DeviceGuideTableSectionControl));

    /// <summary>
    /// Table content; the property has no default value, so it reads null until it is bound or set.
    /// </summary>
    public static readonly DependencyProperty TableDataProperty = DependencyProperty.Register(nameof(TableData), typeof(GenericTableViewModel), typeof(DeviceGuideTableSectionControl));

    public DeviceGuideTableSectionControl()
    {
        InitializeComponent();
    }

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public DualStyleTextBlockViewModel? DualStyleText
    {
        get => (DualStyleTextBlockViewModel?)GetValue(DualStyleTextProperty);
        set => SetValue(DualStyleTextProperty, value);
    }

    public GenericTableViewModel TableData
    {
        get => (GenericTableViewModel)GetValue(TableDataProperty);
        set => SetValue(TableDataProperty, value);
    }
}
