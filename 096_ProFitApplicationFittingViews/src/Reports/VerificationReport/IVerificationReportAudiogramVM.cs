/*
 * Audiogram data for one side of the verification report. For AC, BC and UCL, it gives both a
 * measured curve and a no-response curve, each a key-sorted list of integer keys to double values,
 * plus the titles for both axes.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public interface IVerificationReportAudiogramVM
    {
        SortedList<int, double> ACCurve { get; }
        SortedList<int, double> ACCurveNoResponse { get; }
        SortedList<int, double> BCCurve { get; }
        SortedList<int, double> BCCurveNoResponse { get; }
        SortedList<int, double> UCLCurve { get; }
        SortedList<int, double> UCLCurveNoResponse { get; }
        FittingSide Side { get; }
        string XAxis { get; }
        string YAxis { get; }
    }
}
