/*
 * Makes smart copy-fitting available through MEF as the ICopyHelper export, passing the source and
 * destination controllers to the shared fitting-data routine.
 */
using PRINOZO.App.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Implementations of DORMEREX-based copy-fitting classes.
    /// </summary>
    [Export(typeof(ICopyHelper))]
    public class CopyHelper : ICopyHelper
    {
        public void DoSmartCopyFitting(IMarketedHearingAidController sourceMhac, IMarketedHearingAidController destinationMhac, FittingSide side)
        {
            bool copyResultIncomplete;
            // Copies fitting data from sourceMhac into destinationMhac. The called signature
            // requires an out flag that reports whether the copy was incomplete.
            CommonFittingDataFunctions.DoSmartCopyFitting(sourceMhac, destinationMhac, out copyResultIncomplete);
        }
    }
}
