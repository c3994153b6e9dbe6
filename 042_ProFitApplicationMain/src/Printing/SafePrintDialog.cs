using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ProFit.Application.Main.Printing
{
    /// <summary>
    /// The system print dialog shown over an owner window. When the dialog can't be shown (no
    /// printer, print system unavailable) it counts as cancelled.
    /// </summary>
    public class SafePrintDialog
    {
        private readonly PrintDialog _printDialog = new PrintDialog();

        public bool? ShowDialog(Window owner)
        {
            try
            {
                // The system dialog is owned by the active window, so the owner is activated first.
                owner?.Activate();
                return _printDialog.ShowDialog();
            }
            catch (PrintDialogException)
            {
                return false;
            }
        }

        public void PrintDocument(DocumentPaginator documentPaginator, string description)
        {
            _printDialog.PrintDocument(documentPaginator, description);
        }
    }
}
