/*
 * Printing contract: confirm, get printable Size, run validation, and print any number of visuals
 * under one description.
 */
using System.Windows;
using System.Windows.Media;

namespace ProFit.Application.Main.Printing
{
    public interface IPrintEngine
    {
        bool ConfirmPrint();
        Size GetPrintableArea();
        void Print(string description, params Visual[] visuals);
        bool DoPrintingValidationActions();
    }
}
