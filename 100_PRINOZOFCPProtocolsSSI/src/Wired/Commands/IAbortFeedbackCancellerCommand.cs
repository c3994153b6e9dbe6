/*
 * A marker interface with no members; implementing it adds no behaviour.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IAbortFeedbackCancellerCommand
    {
    }
}
