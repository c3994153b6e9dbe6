/*
 * Keeps the last known mute state and attempts to change it, with an optional force flag; the
 * attempt returns a bool.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IFittingInstrumentMuteServices
{
    bool LastKnownMuteState { get; }

    bool AttemptSetMuteState(bool mute, bool forceMute = false);
}
