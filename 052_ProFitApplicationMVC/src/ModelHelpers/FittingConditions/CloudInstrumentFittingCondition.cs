/*
 * Live fitting condition for an instrument reached through the cloud service manager. It passes no
 * other-side serial number to its base and reports Cloud as the instrument source for any side.
 * GetCloudInformation ignores its arguments and returns the single cloud information object built
 * in the constructor.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC.Controllers;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    internal class CloudInstrumentFittingCondition : NewLiveFittingCondition
    {
        private readonly FittingInstrumentCloudInformation _fittingInstrumentCloudInformation;

        public CloudInstrumentFittingCondition(IMarketedHearingAidController controller, Side side, IAudiogramComposer audiogramComposer, ICloudServiceManager cloudServiceManager, SessionSaveModel initialSessionSaveModel)
            : base(controller, side, null, audiogramComposer, initialSessionSaveModel)
        {
            // Built once from this condition's side and the flag true; every GetCloudInformation
            // call returns this same object.
            _fittingInstrumentCloudInformation = new FittingInstrumentCloudInformation(side, true, cloudServiceManager);
        }

        public override FittingInstrumentSource GetContextInitializeInstrumentSource(Side side)
        {
            return FittingInstrumentSource.Cloud;
        }

        public override FittingInstrumentCloudInformation GetCloudInformation(Side side, ICloudServiceManager cloudServiceManager)
        {
            return _fittingInstrumentCloudInformation;
        }
    }
}
