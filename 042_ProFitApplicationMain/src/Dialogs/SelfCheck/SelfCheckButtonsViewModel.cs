using System;
using System.Windows;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.SelfCheck
{
    /// <summary>
    /// This viewmodel can be used in any screen.
    /// 
    /// All the event handlers are virtual
    /// 
    /// This viewmodel handles:
    /// 1) The Run Self Check button
    /// 2) The Close Self Check button (appears inside modal dialogs)
    /// 3) The Cancel typically shows up within the Self Check button
    /// 
    /// </summary>
    public class SelfCheckButtonsViewModel : PropertyChangedViewModel
    {
        // click
        public event EventHandler CloseSelfCheckClicked;

        // click begin
        public event EventHandler ExecuteSelfCheckClicked;

        // click cancel
        public event EventHandler CancelSelfCheckClicked;


        private bool _beginCancelEnabled;

        /// <summary>
        /// These Enabled are set to true when it is ready to be pressed
        /// It should be true as needed via the handlers
        /// </summary>
        public bool BeginCancelEnabled
        {
            get => _beginCancelEnabled;

            set => SetProperty(ref _beginCancelEnabled, value);
        }

        private bool _isCancelButton;

        /// <summary>
        /// The IsCancel button sets the "click" to be either Cancel or Begin
        /// IsCancelButton is toggled within the handlers
        /// </summary>
        public bool IsCancelButton
        {
            get => _isCancelButton;

            // Always raises notifications, even for an unchanged value, so the caption is read
            // from the translator again on every assignment.
            set
            {
                _isCancelButton = value;

                if (_isCancelButton is true)
                {
                    // One button serves both roles, and its caption follows the mode.
                    BeginCancelButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OpBtn_Cancel_CaptionLabel);
                }
                else
                {
                    BeginCancelButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OpBtn_Action_BeginLabel);
                }

                OnPropertyChanged(nameof(IsCancelButton));
                OnPropertyChanged(nameof(BeginCancelButtonText));
            }
        }

        private bool _CloseEnabled;

        /// <summary>
        /// See BeginCancelEnabled
        /// This is for the close button
        /// </summary>
        public bool CloseSelfCheckEnabled
        {
            get => _CloseEnabled;
            // No property change is raised here. Only the close command's CanExecute is refreshed,
            // and that is what enables the bound button.
            set
            {
                _CloseEnabled = value;
                CloseSelfCheckCommand.FireCanExecuteChanged();
            }
        }

        private DelegateCommand _runSelfCheckCommand;
        /// <summary>
        /// This is a delegate command that gets used / bound within the XAML
        /// runs the self check
        /// </summary>
        public DelegateCommand RunSelfCheckCommand
        {
            get => _runSelfCheckCommand;
            set => SetProperty(ref _runSelfCheckCommand, value);
        }

        private DelegateCommand _closeSelfCheckCommand;
        /// <summary>
        /// This is a delegate command that gets used / bound within the XAML
        /// closes the modal dialog
        /// </summary>
        public DelegateCommand CloseSelfCheckCommand
        {
            get => _closeSelfCheckCommand;
            set => SetProperty(ref _closeSelfCheckCommand, value);
        }

        private string _beginCancelButtonText;

        /// <summary>
        /// a combination of binding the Begin / Cancel button
        /// </summary>
        public string BeginCancelButtonText
        {
            get => _beginCancelButtonText;
            set => SetProperty(ref _beginCancelButtonText, value);
        }


        /// <summary>
        /// SelfCheckButtonsViewModel constructor
        /// </summary>
        public SelfCheckButtonsViewModel()
        {
            // The commands must exist before the setters below, which call FireCanExecuteChanged
            // on them.
            RunSelfCheckCommand = new DelegateCommand(ExecuteSelfCheck, CanExecuteSelfCheck);
            CloseSelfCheckCommand = new DelegateCommand(ExecuteCloseSelfCheck, CanCloseSelfCheck);

            CloseSelfCheckEnabled = true;
            // This constructor always allows running. The other one takes the flag from
            // isLiveFitting.
            CanRunSelfDiagnosisCommand = true;
            IsCancelButton = false;
        }


        /// <summary>
        /// Can close SelfCheck
        /// </summary>
        /// <param name="arg">The argument.</param>
        /// <returns></returns>
        private bool CanCloseSelfCheck(object arg) => _CloseEnabled;

        /// <summary>
        /// Executes the Close of self check
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteCloseSelfCheck(object obj) => OnCloseSelfCheckClicked();


        /// <summary>
        /// Can execute SelfCheck
        /// </summary>
        /// <param name="arg">The argument.</param>
        /// <returns></returns>
        private bool CanExecuteSelfCheck(object arg) => CanRunSelfDiagnosisCommand;

        /// <summary>
        /// Executes the SelfCheck
        /// Additional check for IsCancelButton
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteSelfCheck(object obj)
        {
            // The same command cancels or begins depending on IsCancelButton. Its CanExecute
            // reflects only CanRunSelfDiagnosisCommand, so Cancel is also disabled whenever
            // running is disallowed.
            if (IsCancelButton is true)
            {
                OnCancelSelfCheckClicked();
            }
            else
            {
                OnExecuteSelfCheckClicked();
            }
        }

        /// <summary>
        /// This should be set from the event handler
        /// when the feature is started. This means that it is cancelable
        /// </summary>
        public virtual void Handle_SelfDiagnosisManager_FeatureCommandInitiated()
        {
            // While the check runs, the button acts as Cancel and Close stays disabled until the
            // completed handler resets both.
            IsCancelButton = true;
            CloseSelfCheckEnabled = false;
        }

        /// <summary>
        /// This should be set from the event handler to reset it after it's done with the digilab
        /// </summary>
        public virtual void Handle_SelfDiagnosisManager_FeatureCommandCompleted()
        {
            // Returns the button to Begin and enables Close again.
            IsCancelButton = false;
            CloseSelfCheckEnabled = true;
        }

        /// <summary>
        /// This handler and the routine handler write the same flag, so whichever is called last
        /// wins.
        /// </summary>
        public virtual void Handle_FittingInstrument_SameInstrumentConnectedChanged(bool canRunSelfDiagnosisCommand)
        {
            CanRunSelfDiagnosisCommand = canRunSelfDiagnosisCommand;
        }

        public virtual void Handle_SelfDiagnosisPanel_SelfCheckRoutineChanged(bool canRunSelfDiagnosisCommand)
        {
            CanRunSelfDiagnosisCommand = canRunSelfDiagnosisCommand;
        }

        private bool _CanRunSelfDiagnosisCommand;

        /// <summary>
        /// Protected so derived screens can change it. Every set refreshes the run command's
        /// CanExecute.
        /// </summary>
        protected bool CanRunSelfDiagnosisCommand
        {
            get => _CanRunSelfDiagnosisCommand;
            set
            {
                _CanRunSelfDiagnosisCommand = value;
                // we want to refire the command
                RunSelfCheckCommand.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but Run is enabled only for a live fitting.
        /// </summary>
        public SelfCheckButtonsViewModel(bool isLiveFitting)
        {
            RunSelfCheckCommand = new DelegateCommand(ExecuteSelfCheck, CanExecuteSelfCheck);
            CloseSelfCheckCommand = new DelegateCommand(ExecuteCloseSelfCheck, CanCloseSelfCheck);

            CloseSelfCheckEnabled = true;
            CanRunSelfDiagnosisCommand = isLiveFitting;
            IsCancelButton = false;
        }

        /// <summary>
        /// Defaults to Visible, the zero value of Visibility.
        /// </summary>
        private Visibility _buttonsVisible;

        public Visibility ButtonsVisible
        {
            get => _buttonsVisible;

            set => SetProperty(ref _buttonsVisible, value);
        }


        /// <summary>
        /// Called on close SelfCheck Click event.
        /// </summary>
        private void OnCloseSelfCheckClicked() => CloseSelfCheckClicked?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Called on execute SelfCheck Click event.
        /// </summary>
        private void OnExecuteSelfCheckClicked() => ExecuteSelfCheckClicked?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Called on cancel SelfCheck Click event.
        /// </summary>
        private void OnCancelSelfCheckClicked() => CancelSelfCheckClicked?.Invoke(this, EventArgs.Empty);
        
    }
}
