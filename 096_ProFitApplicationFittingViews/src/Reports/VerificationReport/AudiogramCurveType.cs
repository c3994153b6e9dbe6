/*
 * Holds the string keys AC, BC and UCL for audiogram curve types in the verification report.
 */
namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    internal struct AudiogramCurveType
    {
        internal const string AC = "AC";
        internal const string BC = "BC";
        internal const string UCL = "UCL";
    }
}
