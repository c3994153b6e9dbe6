using System.Collections.Generic;
using System.Linq;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the print dialog and the session notes' export (096 CustomPrintDialog/, SessionNotes/) record, under the
    /// features and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// A print dialog button: the button, the selected report and one value a selected option ("name: value").
        /// </summary>
        public static void TrackPrintButtonClicked(string button, string report, IDictionary<string, string> selectedOptions) =>
            Track(DataTrackingConstants.FEATURE__PRINT_DIALOG,
                new[] { (DataTrackingConstants.KEY__PRINT_BUTTONCLICKED, button), (DataTrackingConstants.KEY__PRINT_REPORT, report) }
                    .Concat(selectedOptions.Select(option => (DataTrackingConstants.KEY__PRINT_REPORT_OPTIONS, $"{option.Key}: {option.Value}")))
                    .ToArray());

        public static void TrackSessionNotesExportOperation(string source, string exportType) =>
            Track(DataTrackingConstants.FEATURE__SESSION_NOTES,
                (DataTrackingConstants.KEY__SESSION_NOTES_EXPORT_SOURCE, source),
                (DataTrackingConstants.KEY__SESSION_NOTES_EXPORT_TYPE, exportType));
    }
}
