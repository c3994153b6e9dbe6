/*
 * Hosts one section of the device guide as a WPF user control, exposing a header, a content object
 * with its data template, an icon type and an icon source string as dependency properties so
 * markup can bind to them. The CLR properties below only wrap GetValue and SetValue on those
 * dependency properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideSection.xaml
    /// </summary>
    public partial class DeviceGuideSection : UserControl
    {
        /// <summary>
        /// None of the five registrations pass metadata, so defaults are the type defaults and no
        /// change callbacks run: null for the string, template and object properties, and the zero
        /// value of the enum for IconType.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(DeviceGuideSection));
        public static readonly DependencyProperty SectionContentTemplateProperty = DependencyProperty.Register(nameof(SectionContentTemplate), typeof(DataTemplate), typeof(DeviceGuideSection));
        public static readonly DependencyProperty SectionContentProperty = DependencyProperty.Register(nameof(SectionContent), typeof(object), typeof(DeviceGuideSection));
        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register(nameof(IconType), typeof(AccessoryFunctionIconType), typeof(DeviceGuideSection));
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(nameof(IconSource), typeof(string), typeof(DeviceGuideSection));

        public DeviceGuideSection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and styles set the dependency property directly, so any logic added to these
        /// wrappers would not run for them.
        /// </summary>
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate SectionContentTemplate { get => (DataTemplate)GetValue(SectionContentTemplateProperty); set => SetValue(SectionContentTemplateProperty, value); }
        public object SectionContent { get => GetValue(SectionContentProperty); set => SetValue(SectionContentProperty, value); }
        public AccessoryFunctionIconType IconType { get => (AccessoryFunctionIconType)GetValue(IconTypeProperty); set => SetValue(IconTypeProperty, value); }
        public string IconSource { get => (string)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }
    }
}
