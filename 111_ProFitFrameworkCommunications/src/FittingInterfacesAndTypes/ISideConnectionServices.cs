/*
 * Gives one side's virtual hearing aid and the discovery data of the aid being fitted.
 */
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface ISideConnectionServices
{
    IVirtualHearingAid VirtualHearingAid { get; }

    IAidDiscoveryData FittingAidDiscoveryData { get; }
}
