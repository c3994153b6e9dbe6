/*
 * Tracks the three installer steps, welcome, options and install, as task items shown in list
 * order. Each Activate method turns on its own step and completes the one before it, then
 * announces the derived IsWelcome, IsSetup and IsInstalling flags so bound views refresh.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;
using ProFit.Setup.Translation;
using ProFitStringEnums;

namespace ProFit.Setup.ViewModel
{
    public class TaskPageViewModel : NotifyPropertyChanged
    {
        public List<TaskPageItemViewModel> TaskPageItems { get; private set; }
        private TaskPageItemViewModel TaskPageItemWelcome { get; set; }
        private TaskPageItemViewModel TaskPageItemSetup { get; set; }
        private TaskPageItemViewModel TaskPageItemInstall { get; set; }

        public TaskPageViewModel()
        {
            // List order is display order; the three private properties are assigned inside the
            // initializer so they refer to the same objects as the list.
            TaskPageItems = new List<TaskPageItemViewModel>
            {
                (TaskPageItemWelcome = new TaskPageItemViewModel(ProFitInstallerStringKeys.TaskWelcome)),
                (TaskPageItemSetup = new TaskPageItemViewModel(ProFitInstallerStringKeys.TaskOptions)),
                (TaskPageItemInstall = new TaskPageItemViewModel(ProFitInstallerStringKeys.TaskProgress))
            };
        }

        public void ActivateWelcome()
        {
            TaskPageItemWelcome.Activate();
            OnPropertyChanged("IsWelcome");
        }

        public void ActivateSetup()
        {
            TaskPageItemSetup.Activate();
            TaskPageItemWelcome.Complete();
            OnPropertyChanged("IsSetup");
            OnPropertyChanged("IsWelcome");
        }

        public void ActivateInstall()
        {
            TaskPageItemInstall.Activate();
            TaskPageItemSetup.Complete();
            OnPropertyChanged("IsInstalling");
            OnPropertyChanged("IsSetup");
        }

        public bool IsInstalling
        {
            get { return TaskPageItemInstall.Active; }
        }

        public bool IsWelcome
        {
            // A step counts as current only while the next one is inactive: after ActivateSetup,
            // welcome is completed and inactive, so IsWelcome is false and IsSetup is true.
            get { return TaskPageItemWelcome.Active && !TaskPageItemSetup.Active; }
        }

        public bool IsSetup
        {
            get { return TaskPageItemSetup.Active && !TaskPageItemInstall.Active; }
        }
    }
}
