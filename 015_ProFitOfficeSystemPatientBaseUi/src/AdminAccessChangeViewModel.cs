/*
 * Holds the users shown in the admin access change dialog, wrapping each qualifying conflict entry
 * for binding, and records whether the dialog ended with OK or Cancel. The OK and Cancel commands
 * each set Result and then close the inherited Dialog, so a caller reads Result after the modal
 * dialog returns.
 */
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Framework;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Collections.Generic;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class AdminAccessChangeViewModel : PatientBaseViewModelBase
    {
        #region constructor
        /// <summary>
        /// Only entries flagged RemoveAdmin whose role is ZenrovioEAUser are listed; a null list
        /// leaves the collection empty and the dialog still opens.
        /// </summary>
        public AdminAccessChangeViewModel(List<IUserConflictData> userConflict)
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            // The collection is created before the null check, so it exists even when no entry
            // qualifies.
            AdminAccessChangeList = new ObservableCollection<UserConflictDataViewWrapper>();
            if (userConflict != null)
            {
                foreach (IUserConflictData item in userConflict)
                {
                    if (item.RemoveAdmin)
                    {
                        if (item.Role == PatientBaseRole.ZenrovioEAUser)
                        {
                            UserConflictDataViewWrapper wrapper = new UserConflictDataViewWrapper(item);
                            AdminAccessChangeList.Add(wrapper);
                        }
                    }
                }
            }
        }
        #endregion

        public ICommand OkCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ObservableCollection<UserConflictDataViewWrapper> AdminAccessChangeList { get; private set; }
        /// <summary>
        /// Defaults to false, so a dialog closed without either command reports false.
        /// </summary>
        public bool Result { get; set; }

        private void ExecuteOk(object parameter)
        {
            // Result is set before Close so it already holds the choice when the modal call
            // returns.
            Result = true;
            Dialog.Close();
        }

        private void ExecuteCancel(object parameter)
        {
            Result = false;
            Dialog.Close();
        }
    }
}
