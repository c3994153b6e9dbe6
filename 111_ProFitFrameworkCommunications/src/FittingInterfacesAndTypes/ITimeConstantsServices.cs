/*
 * Switches a fitting side's aid to fast time constants and back to its original ones.
 */
namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface ITimeConstantsServices
{
    void SetAidToFastTimeConstants(Components.FittingSide side);

    void RestoreAidToOriginalTimeConstants(Components.FittingSide side);
}
