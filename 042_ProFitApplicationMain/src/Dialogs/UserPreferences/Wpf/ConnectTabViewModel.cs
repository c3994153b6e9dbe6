/*
 * Edits a list of serial numbers to ignore and the flag for showing patient names in toasts, read
 * from a connect-tab facade and a general-tab facade. The add and remove commands each build a new
 * array instead of changing the current one, and then raise a change notification for every
 * property. ApplyChanges copies changed values back to the facades and commits them.
 */
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public class ConnectTabViewModel : TabViewModelBase
    {
        private ConnectTabUserPreferencesFacade _connectTabUserPreferencesFacade;
        private GeneralTabUserPreferencesFacade _generalTabUserPreferencesFacade;
        private string _serialNumber;
        private string _ignoreSerialNumberSelected;
        private bool _showPatientNamesInToastSelected;


        //COMMANDS
        public ICommand AddSerialNumberCommand { get; private set; }
        public ICommand RemoveSerialNumberCommand { get; private set; }

        public ConnectTabViewModel(UserPreferencesViewModel parent) : base(parent)
        {
            _connectTabUserPreferencesFacade = new ConnectTabUserPreferencesFacade();
            _generalTabUserPreferencesFacade = new GeneralTabUserPreferencesFacade();

            AddSerialNumberCommand = new DelegateCommand(ExecuteAddSerialNumber);
            RemoveSerialNumberCommand = new DelegateCommand(ExecuteRemoveSerialNumber);

            Initialize();
        }

        public override bool ApplyChanges()
        {

            // Arrays compare by reference here, so any list rebuilt by the add or remove command
            // is always written back.
            if (_connectTabUserPreferencesFacade.IgnoreSerialNumberList != IgnoreSerialNumberList)
            {
                _connectTabUserPreferencesFacade.IgnoreSerialNumberList = IgnoreSerialNumberList;
            }

            if (_generalTabUserPreferencesFacade.ShowPatientNamesInToast != ShowPatientNamesInToastSelected)
            {
                _generalTabUserPreferencesFacade.ShowPatientNamesInToast = ShowPatientNamesInToastSelected;
            }

            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);
            return true;
        }

        public void Initialize()
        {
            IgnoreSerialNumberList = _connectTabUserPreferencesFacade.IgnoreSerialNumberList;
            ShowPatientNamesInToastSelected = _generalTabUserPreferencesFacade.ShowPatientNamesInToast;
            // A null name refreshes every binding. The ignore list is an auto-property that raises
            // no notification of its own.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Only re-reads the stored facade values.
        /// </summary>
        public override void RestoreToDefaults()
        {
            Initialize();
        }

        public override string DisplayName => UITranslator.GetString(ProFitStringKeys.layoutDisplayName_ConnectTab);

        public override UserPreferenceTab UserPreferenceType { get { return UserPreferenceTab.Connect; } }

        public string[] IgnoreSerialNumberList { get; set; }
        public string SerialNumber { get { return _serialNumber; } set { SetProperty(ref _serialNumber, value, "SerialNumber"); } }
        public string IgnoreSerialNumberSelected { get { return _ignoreSerialNumberSelected; } set { SetProperty(ref _ignoreSerialNumberSelected, value, "IgnoreSerialNumberSelected"); } }


        public bool ShowPatientNamesInToastSelected
        {
            get { return _showPatientNamesInToastSelected; }
            set { SetProperty(ref _showPatientNamesInToastSelected, value, "ShowPatientNamesInToastSelected"); IsDirty = true; }
        }

        public bool IsWirelessProfileSupported => true;

        public bool CanAddSerialNumber
        {
            get
            {

                // The list can hold at most 12 entries: 11 allows another, 12 does not. A null
                // list also blocks adding.
                return IgnoreSerialNumberList != null && IgnoreSerialNumberList.Length < 12;
            }
        }

        private void ExecuteAddSerialNumber(Object parameter)
        {
            var ignoreSerialNumberList = new ArrayList(IgnoreSerialNumberList);
            // An exact duplicate is skipped, with no change to the list or the dirty flag.
            if (ignoreSerialNumberList.Contains(SerialNumber))
            {
                return;
            }

            ignoreSerialNumberList.Add(SerialNumber);
            IgnoreSerialNumberList = ignoreSerialNumberList.Cast<string>().ToArray();
            SerialNumber = string.Empty;
            // Notifies all properties, which updates the list binding and CanAddSerialNumber.
            OnPropertyChanged(null);
            IsDirty = true;

        }

        private void ExecuteRemoveSerialNumber(Object parameter)
        {
            var ignoreSerialNumberList = new ArrayList(IgnoreSerialNumberList);
            // Removes the first match only; if nothing matches, the list is unchanged but the tab
            // is still marked dirty.
            ignoreSerialNumberList.Remove(IgnoreSerialNumberSelected);
            IgnoreSerialNumberList = ignoreSerialNumberList.Cast<string>().ToArray();
            IgnoreSerialNumberSelected = string.Empty;
            OnPropertyChanged(null);
            IsDirty = true;
        }
    }
}
