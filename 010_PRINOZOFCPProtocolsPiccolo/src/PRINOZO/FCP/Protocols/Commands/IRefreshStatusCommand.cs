/*
 * Refreshes status through a blocking form or a task-based form, with no arguments or result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IRefreshStatusCommand
  {
    void RefreshStatus();

    Task RefreshStatusAsync();
  }
}
