/*
 * Device details for one side of the verification report: model, serial number, firmware, fitting
 * formula, matrix with its label, acoustic options, side name and an instrument image for display.
 */
using System.Windows.Media;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public interface IVerificationReportDeviceInformationVM
    {
        string Firmware { get; }
        string FittingFormula { get; }
        ImageSource InstrumentImage { get; }
        string Matrix { get; }
        string MatrixLabel { get; }
        string Model { get; }
        string SerialNumber { get; }
        FittingSide Side { get; }
        string SideName { get; }
        string AcousticOptions { get; }
    }
}
