/*
 * Code-behind for the memory diagnostics window; it only loads its XAML into the custom window.
 */
using System.Windows;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Dialogs.MemoryDiagnostics
{
    public partial class MemoryDiagnosticsWindow : CustomWindow
    {
        public MemoryDiagnosticsWindow()
        {
            InitializeComponent();
        }
    }
}
