/*
 * Carries the device details shown at the top of a data log report as plain properties.
 */
using System.Windows.Media;

// ReSharper disable once CheckNamespace
namespace ProFit.Application.FittingViews.Reports.DataLog
{
    /// <summary>
    /// Setters are internal, so only this assembly fills the values; the design-time model uses an
    /// object initializer and leaves InstrumentImage and MatrixLabel null.
    /// </summary>
    public class DataLogReportDeviceInformationViewModel
    {
        public string Firmware { get; internal set; }
        public string FittingFormula { get; internal set; }
        public ImageSource InstrumentImage { get; internal set; }
        public string Matrix { get; internal set; }
        public string MatrixLabel { get; internal set; }
        public string Model { get; internal set; }
        public string SerialNumber { get; internal set; }
        public Framework.Components.FittingSide Side { get; internal set; }
        public string SideName { get; internal set; }
        public string DataLogDates { get; internal set; }
    }
}
