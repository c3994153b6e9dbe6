/*
 * Runs feedback-canceller initialization for the left, right or both hearing aids, as chosen by a
 * FittingSide value, and keeps the outcome in a pair of results. The right side's service is used
 * when right is included. For binaural fitting, that service also receives the left service and
 * fills both results. The initialization runs through the WPF application dispatcher.
 * FBCInitProgressEventArgs carries a progress id and a side for progress reporting.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.FeedbackCancellation;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskFeedbackCanceller2 : CommunicationsTask
  {
    /// <summary>
    /// Filled during execution; entries for sides that were not run keep their default values.
    /// </summary>
    private readonly IPair<FeedbackCancellationResult> _results;
    private readonly FittingSide _fittingSide;

    public IReadOnlyPair<FeedbackCancellationResult> FeedbackCancellationResults { get { return _results; } }



    /// <summary>
    /// The base task side is None; the sides actually used come from _fittingSide.
    /// </summary>
    public TaskFeedbackCanceller2(FittingSide side = FittingSide.None) : base(Side.None)
    {
      _fittingSide = side;
      _results = new Pair<FeedbackCancellationResult>();   
    }
    protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
    {
      // For example, Binaural or Right picks the right-side service, and Left picks the left one.
      // None makes both lookups return null.
      var fbcService = _fittingSide.IsSideIncluded(FittingSide.Right) ?
          GetFeedbackCancellationService(Side.Right, taskDataProvider) :
          GetFeedbackCancellationService(Side.Left, taskDataProvider);

      // A missing controller or service, or FittingSide.None, ends the task without changing the
      // results.
      if (fbcService == null)
      {
        return;
      }


      // InvokeAsync returns an operation that wraps the async lambda's Task. The first await gets
      // that Task and the second waits until initialization finishes on the dispatcher thread.
      await await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
      {
        if (_fittingSide == FittingSide.Binaural)
        {
          (FeedbackCancellationResult leftResult, FeedbackCancellationResult rightResult) = await fbcService.InitializeFeedbackCancellerOnBothSidesAsync(
                                                                          cancellationToken,
                                                                          GetFeedbackCancellationService(Side.Left, taskDataProvider)).ConfigureAwait(false);

          _results.Left = leftResult;
          _results.Right = rightResult;
        }
        else
        {

          // Here _fittingSide is Left or Right, and it picks the entry the single-side result goes
          // into.
          _results[_fittingSide] = await fbcService.InitializeFeedbackCancellerOnThisSideAsync(cancellationToken).ConfigureAwait(false);



        }
      });      
    }

    public override bool IsWriteTask => true;

    /// <summary>
    /// Returns null for a side that _fittingSide excludes, or when the controller or its service is
    /// absent.
    /// </summary>
    IFeedbackCancellationInitializationService GetFeedbackCancellationService(Side requestedSide, ICommunicationsTaskDataProvider taskDataProvider)
    {
      if (_fittingSide.IsSideIncluded(requestedSide.ToFittingSide()))
      {
        return taskDataProvider.GetHearingAidController(requestedSide)?.GetComponent<IFeedbackCancellationInitializationService>();
      }

      return null;
    }

  }

  public class FBCInitProgressEventArgs : EventArgs
  {
    public FBCInitProgressEventArgs(FBCInitProgressID progressID, FittingSide side)
    {
      ProgressID = progressID;
      ProgrammerChannel = side;
    }

    public FBCInitProgressID ProgressID { get; }
    public FittingSide ProgrammerChannel { get; }
  }
}
