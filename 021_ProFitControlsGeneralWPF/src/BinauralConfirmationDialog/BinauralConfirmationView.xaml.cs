/*
 * Creates the dialog view, links it to its view model and hands it with a caption to the
 * host-supplied ShowWpfDialogInInspire delegate; closing goes back through the host-supplied
 * PerformClose action.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF.BinauralConfirmationDialog
{
  /// <summary>
  /// Interaction logic for BinauralConfirmationView.xaml
  /// </summary>
  public partial class BinauralConfirmationView : UserControl, CustomMessageCore.ICloseableDialog
  {
    private BinauralConfirmationView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The wait cursor is restored in finally, so it is reset even if the delegate throws; with no
    /// delegate assigned, no dialog appears, but the cursor is still set and restored.
    /// </summary>
    public static void Show(string caption, BinauralConfirmationViewModel viewModel, string automationID = "")
    {
      var view = new BinauralConfirmationView() { DataContext = viewModel };
      viewModel.View = view;
      try
      {
        Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.SetCursor(Zenrovio.Shared.Controls.WPF.CursorType.Wait);

        Mouse.OverrideCursor = null;
        Mouse.UpdateCursor();

        ShowWpfDialogInInspire?.Invoke(caption, view);
      }
      finally
      {
        Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.RestoreFromCursor(Zenrovio.Shared.Controls.WPF.CursorType.Wait);
      }
    }

    public static Func<string, Object, Object> ShowWpfDialogInInspire { get; set; }
    public Action PerformClose { get; set; }

    public void Close()
    {
      PerformClose?.Invoke();
    }
  }
}
