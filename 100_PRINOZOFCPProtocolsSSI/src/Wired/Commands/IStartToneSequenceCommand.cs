/*
 * Starts a tone from a caller-built raw byte structure, optionally repeating it.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IStartToneSequenceCommand
    {
        void StartToneViaRawStructure(byte[] toneData, bool repeating);
    }
}
