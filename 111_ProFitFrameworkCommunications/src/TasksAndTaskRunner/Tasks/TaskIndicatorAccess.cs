/*
 * Plays the voice or tone indicator of a named indicator group on one side, using the firmware's
 * indicator access component.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using ProFit.Framework.Communications.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskIndicatorAccess : CommunicationsTask
  {
    private readonly string _groupName;
    private readonly bool _isVoice;

    public TaskIndicatorAccess(Side side, string groupName, bool isVoice) : base(side)
    {
      _groupName = groupName;
      _isVoice = isVoice;
    }

    protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
    {
      // A missing firmware control or indicator component ends the task quietly. A missing group
      // or indicator throws InvalidOperationException instead.
      var indicators = taskDataProvider.GetFirmwareControl(Side)?.GetComponent<IIndicatorAccess>();
      if (indicators == null)
        return;

      IDemoIndicatorGroup indicatorGroup = indicators.GetIndicatorGroup(_groupName);
      if (indicatorGroup == null)
        throw new System.InvalidOperationException($"Could not find {_groupName} indicator.");

      // _isVoice selects the voice indicator; otherwise the tone indicator of the same group is
      // played.
      if (_isVoice)
      {
        if (indicatorGroup.VoiceIndicator == null)
          throw new System.InvalidOperationException($"No voice indicator for {_groupName} indicator.");

        await indicatorGroup.VoiceIndicator.PlayAsync().ConfigureAwait(false);
      }
      else
      {
        if(indicatorGroup.ToneIndicator == null)
          throw new System.InvalidOperationException($"No tone indicator for {_groupName} indicator.");

        await indicatorGroup.ToneIndicator.PlayAsync().ConfigureAwait(false);
      }
    } 

    public override bool IsWriteTask => false;
  }
}
