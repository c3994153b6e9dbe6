/*
 * Drives the Report a Problem dialog as a three-step flow over one shared ReportAProblemModel. The
 * constructor loads the model from a JSON file in the common application data directory, or starts
 * with an empty model. It then builds the step view models in a fixed order and wires each step's
 * RequestNextStep to move to the following step. Setting CurrentStep recomputes which buttons are
 * available and raises CurrentStepChanged. A model update marks the state dirty, and closing then
 * writes the model back to the same file before running the caller's close command.
 */
using ProFit.Framework.Components.Json;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Framework.MVVM;
using System.IO;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem
{
    public class ReportAProblemViewModel : BaseNotifyPropertyChanged, IDisposable
    {
        public event EventHandler CurrentStepChanged;

        /// <summary>
        /// Used for both the load in the constructor and the save on close, so both always touch
        /// the same path.
        /// </summary>
        private const string SUPPORT_REQUESTS_FILENAME = "ProFitSupportRequests.json";

        private readonly ReportAProblemModel _model;
        private readonly List<BaseReportAProblemStepViewModel> _steps = new List<BaseReportAProblemStepViewModel>();

        /// <summary>
        /// Set by any model Updated event and never cleared; it only decides whether closing writes
        /// the file.
        /// </summary>
        private bool _isDirty;
        private BaseReportAProblemStepViewModel _currentStep;

        public ReportAProblemViewModel(IReportAProblemDataProvider dataProvider, DelegateCommand closeCommand, ReportAProblemStep initialStep)
        {
            ArgumentNullException.ThrowIfNull(dataProvider, nameof(dataProvider));
            ArgumentNullException.ThrowIfNull(closeCommand, nameof(closeCommand));

            DataProvider = dataProvider;
            ViewPreviousSubmissionsButton = new ButtonViewModel(new DelegateCommand(_ => 
            {
                CurrentStep = _steps.FirstOrDefault(s => s.Step == ReportAProblemStep.PreviousSubmissions);
            }));
            ViewPreviousSubmissionsButton.Caption = DataProvider.ViewPreviousSubmissions;

            BackToReportAProblemButton = new ButtonViewModel(new DelegateCommand(_ => 
            {
                CurrentStep = _steps.FirstOrDefault(s => s.Step == ReportAProblemStep.ExperiencingAnIssue);
            }));
            BackToReportAProblemButton.Caption = DataProvider.BackToReportAProblem;

            // Close and Done both use this wrapper. When the model has changed, it saves the JSON
            // first and only then runs the caller's command, so an exception from the write skips
            // the close command. _model is assigned later in this constructor, but it is read only
            // when the command runs.
            WrappedCommand closeWrappedCommand = new WrappedCommand(closeCommand, obj =>
            {
                if (_isDirty)
                {
                    string jsonFilePath = Path.Combine(AppPathManager.CommonApplicationDataDirectory, SUPPORT_REQUESTS_FILENAME);
                    string jsonContents = _model.Serialize();
                    File.WriteAllText(jsonFilePath, jsonContents);
                }

                closeCommand.Execute(obj);
            });

            CloseButton = new ButtonViewModel(closeWrappedCommand);
            CloseButton.Caption = DataProvider.Close;

            DoneButton = new ButtonViewModel(closeWrappedCommand);
            DoneButton.Caption = DataProvider.Done;

            string absoluteJsonFilePath = Path.Combine(AppPathManager.CommonApplicationDataDirectory, SUPPORT_REQUESTS_FILENAME);
            // An existing file is deserialized as it stands; without one, the submission history
            // starts empty.
            if (File.Exists(absoluteJsonFilePath))
            {
                string jsonContents = File.ReadAllText(absoluteJsonFilePath);
                _model = VersionedJsonSerializable<ReportAProblemModel>.Deserialize(jsonContents);
            }
            else
            {
                _model = new ReportAProblemModel();
            }

            PreviousSubmissionsTableViewModel previousSubmissionsTableViewModel = new PreviousSubmissionsTableViewModel(_model, dataProvider);
            _steps.Add(new ExperiencingAnIssueViewModel(_model, dataProvider));
            _steps.Add(new LogFilesSentViewModel(_model, dataProvider, previousSubmissionsTableViewModel));
            _steps.Add(new PreviousSubmissionsViewModel(_model, dataProvider, previousSubmissionsTableViewModel));

            // An initialStep that matches no step, such as an out-of-range cast value, falls back
            // to the first step. The enum's aliases resolve to ExperiencingAnIssue and
            // PreviousSubmissions. This runs before the RequestNextStep handlers are attached.
            CurrentStep = _steps.FirstOrDefault(s => s.Step == initialStep) ?? _steps[0];
            foreach (BaseReportAProblemStepViewModel step in _steps)
            {
                // Steps advance in list order. A request from ExperiencingAnIssue (index 0) moves
                // to LogFilesSent (index 1), while a request from PreviousSubmissions (index 2,
                // the last) is ignored.
                step.RequestNextStep += () =>
                {
                    int currentStepIndex = _steps.IndexOf(step);
                    if (currentStepIndex >= 0 && currentStepIndex < _steps.Count - 1)
                    {
                        CurrentStep = _steps[currentStepIndex + 1];
                    }
                };
            }

            // Subscribed last, so model changes raised while the steps are being built don't mark
            // the state dirty.
            _model.Updated += OnModelUpdated;
        }

        public BaseReportAProblemStepViewModel CurrentStep
        {
            get => _currentStep;
            private set
            {
                // The buttons and CurrentStepChanged are updated only when SetProperty reports
                // that the step actually changed.
                if (SetProperty(ref _currentStep, value))
                {
                    ReportAProblemStep step = _currentStep.Step;
                    ViewPreviousSubmissionsButton.IsAvailable = step == ReportAProblemStep.ExperiencingAnIssue; 
                    BackToReportAProblemButton.IsAvailable = step == ReportAProblemStep.PreviousSubmissions;
                    CloseButton.IsAvailable = step == ReportAProblemStep.ExperiencingAnIssue; 
                    // Close is available only on the first step and Done only on the other two, so
                    // exactly one of them is available on each step.
                    DoneButton.IsAvailable = step == ReportAProblemStep.PreviousSubmissions || step == ReportAProblemStep.LogFilesSent;

                    CurrentStepChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IReportAProblemDataProvider DataProvider { get; init; }
        public ButtonViewModel ViewPreviousSubmissionsButton { get; init; }
        public ButtonViewModel BackToReportAProblemButton { get; init; }
        public ButtonViewModel CloseButton { get; init; }
        public ButtonViewModel DoneButton { get; init; }
         
        private void OnModelUpdated(object sender, EventArgs e)
        {
            _isDirty = true;
        }

        public void Dispose()
        {
            // Detaches from the model and disposes each step; nothing is saved here, since saving
            // happens only through the close command.
            _model.Updated -= OnModelUpdated;
            foreach (BaseReportAProblemStepViewModel step in _steps)
            {
                step.Dispose();
            }
        }
    }
}
