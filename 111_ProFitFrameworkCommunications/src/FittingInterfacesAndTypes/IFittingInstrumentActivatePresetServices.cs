/*
 * Attempts to activate the current preset, taking a postAction callback.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IFittingInstrumentActivatePresetServices
{
    Task AttemptActivateCurrentPresetAsync(Action postAction);
}
