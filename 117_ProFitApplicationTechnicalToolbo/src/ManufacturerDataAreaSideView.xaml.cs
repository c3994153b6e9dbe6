/*
 * Code-behind for a side view that writes a text box's edited text back through its bound property
 * view model's setter when the box loses focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xaml;

using ProFit.Application.TechnicalToolbox.Entity;


namespace ProFit.Application.TechnicalToolbox;

/// <summary>
/// Interaction logic for ManufacturerDataAreaSideView.xaml
/// </summary>
public partial class ManufacturerDataAreaSideView
{
    public ManufacturerDataAreaSideView()
    {
        InitializeComponent();
    }

    private void TextBoxProperty_LostFocus(object sender, RoutedEventArgs e)
    {
        // The sender's DataContext must be a TextBoxPropertyViewModel, or this cast throws.
        TextBoxPropertyViewModel prop = (TextBoxPropertyViewModel)((FrameworkElement)sender).DataContext;
        // When no setter delegate is set, the text is not written back.
        prop.BackingPropertySetter?.Invoke(prop.ValueString);
    }
}
