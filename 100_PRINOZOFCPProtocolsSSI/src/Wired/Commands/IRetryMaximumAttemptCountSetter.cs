/*
 * Single setter taking the maximum attempt count as an int, with no range declared.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IRetryMaximumAttemptCountSetter
    {
        void SetMaximumAttempts(int attempts);
    }
}
