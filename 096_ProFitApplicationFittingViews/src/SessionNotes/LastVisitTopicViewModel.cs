/*
 * Presents one topic from the last visit and lets the user answer it once. The command can run
 * only while the topic's state is Unknown. Running it with a SessionTopicState stores that state,
 * unhides the item, passes this view model to the shared command and refreshes the command's
 * availability.
 */
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore.SessionNotes;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public class LastVisitTopicViewModel : PropertyChangedViewModel
    {
        public SessionTopicModel Topic { get; }

        public SessionTopicState State => Topic.State;

        public string Description => Topic.Description;

        public bool IsUnanswered => Topic.State == SessionTopicState.Unknown;

        public bool IsForceHidden { get; private set; }

        public WrappedCommand AnswerLastVisitTopicCommand { get; }

        public LastVisitTopicViewModel(SessionTopicModel topic, DelegateCommand answerLastVisitTopicCommand)
        {
            Topic = topic;
            // Topics already answered when the view model is built start hidden; answering through
            // this view model clears the flag.
            IsForceHidden = topic.State != SessionTopicState.Unknown;

            AnswerLastVisitTopicCommand = new WrappedCommand(answerLastVisitTopicCommand, param =>
            {
                if (param is SessionTopicState state)
                {
                    Topic.State = state;
                    OnPropertyChanged(nameof(State));
                    IsForceHidden = false;
                    OnPropertyChanged(nameof(IsForceHidden));

                    answerLastVisitTopicCommand.Execute(this);
                    answerLastVisitTopicCommand.FireCanExecuteChanged();
                    OnPropertyChanged(nameof(IsUnanswered));
                }
            },
            _ => IsUnanswered);
        }
    }
}
