/*
 * A live fitting condition for a swap fit that also keeps the saved session's hearing aid data. It
 * starts the new-live audiogram scenario through its base and passes no initial save model.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;

using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public class SwapFitFittingCondition : NewLiveFittingCondition
    {
        public ISavedSessionHearingAidData SavedSessionData { get; }

        public SwapFitFittingCondition(IMarketedHearingAidController mhac, Side side,
            string otherSideSerialNumber, IAudiogramComposer audiogramComposer,
             ISavedSessionHearingAidData savedSessionData)
            : base(mhac, side, otherSideSerialNumber, audiogramComposer, null)
        {
            SavedSessionData = savedSessionData;
        }
    }
}
