using PRINOZO.FCP.FirmwareControl;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public partial class TaskGetReceiverId
  {
    /// <summary>
    /// The result for firmware without digital receiver identification: such an aid names no receiver of its own, so
    /// there is none (null), which the callers read as no receiver change.
    /// </summary>
    private static ReceiverTaskIdResults ReadCatalogResult(IFirmwareControl firmwareControl)
    {
      return null;
    }
  }
}
