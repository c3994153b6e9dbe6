using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DeviceUpdate
{
  /// <summary>
  /// Simple user control window for Device Update
  /// </summary>
  public partial class DeviceUpdateWindow : UserControl
  {
    /// <summary>
    /// Default constructor
    /// </summary>
    public DeviceUpdateWindow()
    {
      // Loads the XAML layout, a list of information lines above a begin button; the named
      // elements are not usable before this call.
      InitializeComponent();
    }
  }
}
