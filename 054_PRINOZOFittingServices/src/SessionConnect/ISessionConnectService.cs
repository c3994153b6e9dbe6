using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SessionConnect
{
    /// <summary>
    /// Copies the settings of another hearing-aid controller into this one when a session is connected to an aid.
    /// </summary>
    public interface ISessionConnectService : IFittingService
    {
        bool CopySettingsFrom(IHearingAidController sourceHearingAidController, bool copyPairingAddressIfPossible);
    }
}
