/*
 * Queues one device UI feature execution on a single side through the programming service's
 * ExecFeatureV2 call, with the flags passed in, the feature id and one argument byte. The
 * constructor always adds SaveStateFlag to the stored flags.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskExecDeviceUIFeatureCommand : CommunicationsTask
  {
    FeatureIds _featureIds;
    UiExecFeatureV2Flags _execFeatureV2Flags;
    byte _featureArg;

    public TaskExecDeviceUIFeatureCommand(Side side, FeatureIds featureId, UiExecFeatureV2Flags flags, byte featureArg = 0) : base(side)
    {
      _featureIds = featureId;
      _execFeatureV2Flags = flags;
      _featureArg = featureArg;

      // For example, flags of None are stored as SaveStateFlag, while flags that already contain
      // it are kept unchanged.
      if ((_execFeatureV2Flags & UiExecFeatureV2Flags.SaveStateFlag) != UiExecFeatureV2Flags.SaveStateFlag)
      {
        // We always want to have the SaveStateFlag set to true so that IG doesn't revert our hearing aids back to a previous state on subsequent fitting updates.
        _execFeatureV2Flags = (_execFeatureV2Flags | UiExecFeatureV2Flags.SaveStateFlag);
      }
    }

    protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
    {
      // The cancellationToken is not passed to this call.
      await taskDataProvider.GetPiccoloProtocol(Side).Services.Programming.Device.UserInterface.ExecFeatureV2.ExecFeatureAsync(
         _execFeatureV2Flags, _featureIds, _featureArg)
         .ConfigureAwait(false);
    }

    /// <summary>
    /// Checks support from the model's last known protocol command state, so callers can test a
    /// feature before they queue this task.
    /// </summary>
    public static bool IsSupported(IDeviceModel deviceModel, FeatureIds featureId)
    {
      return deviceModel.LastKnownProtocolCommandStateProvider.IsFeatureIdSupported(featureId);
    }

    public override bool IsWriteTask => true;
  }
}
