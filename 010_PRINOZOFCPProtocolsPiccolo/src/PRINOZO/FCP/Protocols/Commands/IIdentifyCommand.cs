/*
 * Returns an integer application ID, either directly or through a task.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IIdentifyCommand
  {
    int IdentifyApplicationId();
    Task<int> IdentifyApplicationIdAsync();
  }
}
