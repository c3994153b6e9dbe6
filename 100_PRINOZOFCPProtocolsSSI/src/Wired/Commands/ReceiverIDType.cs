/*
 * Three receiver ID kinds; Unknown is listed first, so it is the enum's default value 0.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public enum ReceiverIDType
    {
        Unknown,
        ResistiveID,
        DigitalID,
    }
}
