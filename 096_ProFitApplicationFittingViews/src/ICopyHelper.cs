/*
 * Performs a smart copy of a fitting from a source to a destination hearing aid controller for one
 * side.
 */
using PRINOZO.App.HearingAid;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
    public interface ICopyHelper
    {
        void DoSmartCopyFitting(IMarketedHearingAidController sourceMhac,
            IMarketedHearingAidController destinationMhac, FittingSide side);
    }
}
