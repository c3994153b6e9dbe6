using System.Windows.Media;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     VM for side label values in the verificaiton report.
    /// </summary>
    public class VerificationReportDeviceInformationViewModel : PropertyChangedViewModel,
        IVerificationReportDeviceInformationVM
    {
        /// <inheritdoc />
        public string AcousticOptions { get; internal set; }

        /// <inheritdoc />
        public string Firmware { get; internal set; }

        /// <inheritdoc />
        public string FittingFormula { get; internal set; }

        /// <inheritdoc />
        public ImageSource InstrumentImage { get; internal set; }

        /// <inheritdoc />
        public string Matrix { get; internal set; }

        /// <inheritdoc />
        public string MatrixLabel { get; internal set; }

        /// <inheritdoc />
        public string Model { get; internal set; }

        /// <inheritdoc />
        public string SerialNumber { get; internal set; }

        /// <inheritdoc />
        public FittingSide Side { get; internal set; }

        /// <inheritdoc />
        public string SideName { get; internal set; }
    }
}
