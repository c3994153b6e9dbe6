/*
 * Progress callback that carries only the event arguments and no sender.
 */
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;

namespace ProFit.Framework.Communications
{
    public delegate void FeedbackCancelInitializationProgressEventHandler(FBCInitProgressEventArgs eventArgs);
}
