/*
 * Has a single member, ClearTalnomexResultsAsync, which returns a Task with no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IClearFeedbackCancellerResultsCommand
    {
        Task ClearTalnomexResultsAsync();
    }
}
