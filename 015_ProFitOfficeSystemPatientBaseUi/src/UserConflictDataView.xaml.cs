/*
 * Backs the dialog where user conflicts are resolved. The constructor wraps only conflicts of type
 * DataModified or UserModified for display, and a null list gives an empty collection. OK checks
 * the username of every wrapper whose source is NewUser. The dialog then closes with Result true
 * only when all of those pass, and otherwise stays open. Cancel closes with Result false. Both
 * paths cast Dialog to Window, so the dialog must be a Window.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.ObjectModel;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class UserConflictViewModel : PatientBaseViewModelBase
   {
        /// <summary>
        /// Always created by the constructor, so the view binds to a collection that may be empty
        /// but is never null.
        /// </summary>
        private ObservableCollection<UserConflictDataViewWrapper> _userConflictDataWrapperList = null;
        private List<IUserConflictData> _userConflictList = null;

        public ICommand OkCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        
        public UserConflictViewModel(List<IUserConflictData> userConflictList)
        {
            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            _userConflictList = userConflictList;
            _userConflictDataWrapperList = new ObservableCollection<UserConflictDataViewWrapper>();
            if (userConflictList != null)
            {
                foreach (IUserConflictData userConflict in _userConflictList)
                {
                    // Other conflict types are left out of the displayed list, though they stay in
                    // _userConflictList.
                    if ((userConflict.ConflictType == ConflictType.DataModified ||
                        userConflict.ConflictType == ConflictType.UserModified))
                    {
                        UserConflictDataViewWrapper userConflictWrapper = new UserConflictDataViewWrapper(userConflict);
                        _userConflictDataWrapperList.Add(userConflictWrapper);
                    }
                }
            }
        }

        public ObservableCollection<UserConflictDataViewWrapper> UserConflictDataWrapperList
        {
            get { return  _userConflictDataWrapperList; }
        } 

        private void ExecuteOk(object parameter)
        {
            bool valid = true;
            // The loop does not stop at the first failure, so CheckUsernameValidity runs for every
            // NewUser wrapper; an empty list passes straight through.
            foreach (UserConflictDataViewWrapper userConflictDataView in UserConflictDataWrapperList)
            {
                if(userConflictDataView.UserSource == UserSource.NewUser)
                {
                    if (!userConflictDataView.CheckUsernameValidity())
                    {
                        valid = false;
                    }
                }
            }
            if (valid == true)
            {
                // Set before Close so the caller sees true after the dialog returns.
                Result = true;
                ((Window)Dialog).Close();
            }
        }

        private void ExecuteCancel(object parameter)
        {
            Result = false;
            ((Window)Dialog).Close();
        }

        public bool Result { get; private set; }
   }

}
