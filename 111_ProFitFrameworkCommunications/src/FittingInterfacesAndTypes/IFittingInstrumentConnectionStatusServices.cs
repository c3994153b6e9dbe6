/*
 * Asynchronously verifies that the aid is connected in live fitting, and can force live
 * disconnected mode when the aid is not currently live on the wire.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IFittingInstrumentConnectionStatusServices
{
    Task<bool> VerifyHearingAidIsConnectedInLiveFittingAsync();

    Task ForceLiveDisconnectedModeIfCurrentlyNotLiveOnWireAsync();
}
