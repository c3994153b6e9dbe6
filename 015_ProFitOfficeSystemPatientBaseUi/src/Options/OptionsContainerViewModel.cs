/*
 * Builds the Users, Sync and Data option tabs for one options dialog and selects the tab whose
 * Mode matches the requested maintenance mode. OK closes the dialog, and Dispose releases the Sync
 * tab.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class OptionsContainerViewModel : PatientBaseViewModelBase, IDisposable
    {
        public OptionsContainerViewModel(MaintenanceMode mode)
        {
            OkCommand = new DelegateCommand(ExecuteOK);

            Tabs = new List<OptionsViewModelBase>();
            UsersTab = new UsersOptionsViewModel();
            SyncTab = new SyncOptionsViewModel();
            DataTab = new DataOptionsViewModel(DataOptionsStartupMode.Normal); //from inside the maintenance screen this is the only valid Mode

            Tabs.Add(UsersTab);
            Tabs.Add(SyncTab);
            Tabs.Add(DataTab);

            // First throws if none of the three tabs reports the requested mode.
            Tabs.First(t => t.Mode == mode).IsSelected = true;
        }

        public ICommand OkCommand { get; }
        public UsersOptionsViewModel UsersTab { get; }
        public SyncOptionsViewModel SyncTab { get; }
        public DataOptionsViewModel DataTab { get; }
        public List<OptionsViewModelBase> Tabs { get; }

        private void ExecuteOK(object parameter)
        {
            Dialog?.Close();
        }

        /// <summary>
        /// Only SyncTab is disposed here.
        /// </summary>
        public void Dispose()
        {
            SyncTab.Dispose();
        }
    }
}
