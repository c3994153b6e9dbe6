/*
 * Internal contract to replace the hearing aid controller and to refresh the marketed
 * configuration.
 */
using PRINOZO.Fitting.HearingAid;

namespace ProFit.Framework.Communications.Interfaces;

internal interface IManageHearingAidController
{
    Task UpdateHearingAidControllerAsync(IHearingAidController newHAC);

    Task RefreshMarketedHearingAidConfigurationAsync();
}
