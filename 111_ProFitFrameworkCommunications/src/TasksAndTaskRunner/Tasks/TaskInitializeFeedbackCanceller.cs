/*
 * Asks one side's feedback-cancellation initialization service to set its bulk delay parameter
 * when the service decides it is needed. The task does nothing when the controller or service is
 * absent.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskInitializeFeedbackCanceller : CommunicationsTask
  {
    public TaskInitializeFeedbackCanceller(Side side):base(side)
    {
    }

    protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
    {
      var fbcService = taskDataProvider.GetHearingAidController(Side)?.GetComponent<IFeedbackCancellationInitializationService>();

      if (fbcService == null)
      {
        return;
      }
      // Whether a write actually happens is decided inside the service; this task only triggers
      // the check.
      await fbcService.SetFBCBulkDelayParameterIfNecessaryAsync().ConfigureAwait(false);     
    }  

    public override bool IsWriteTask => true;
  }
}
