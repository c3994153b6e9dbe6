/*
 * Base for patient dialog view models: it wraps a patient data container, exposes its last name,
 * gender and birth date with change notification, and provides OK and Cancel commands that record
 * a Result and close the Dialog. OK is enabled only while the last name has non-whitespace text,
 * and the LastName setter re-raises CanExecuteChanged so the button follows edits.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ProFit.OfficeSystem.PatientBase.Common;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Controls.WPF.Behaviors;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    /// <summary>
    /// The patient specific base class
    /// </summary>
    public abstract class PatientViewModelBase : PatientBaseViewModelBase
    {
        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }
        public bool Result { get; set; }

        protected PatientViewModelBase(IPatientBasePatientDataContainer patientData)
        {
            PatientData = patientData;
            OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public IPatientBasePatientDataContainer PatientData { get; private set; }

        public string LastName
        {
            get => PatientData.LastName;
            // Setters write through to PatientData only on an actual change, so setting an equal
            // value raises no notification.
            set
            {
                if (PatientData.LastName != value)
                {
                    PatientData.LastName = value;
                    RaisePropertyChanged(nameof(LastName));

                    ((DelegateCommand)OkCommand).FireCanExecuteChanged();
                }
            }
        }

        public int Gender
        {
            get => PatientData.Gender;
            set
            {
                if (PatientData.Gender != value)
                {
                    PatientData.Gender = value;
                    RaisePropertyChanged(nameof(Gender));
                }
            }
        }

        public DateTime? BirthDate
        {
            get
            {
                // Dates before the picker's MinDate or after today read as null, e.g. a stored
                // date of tomorrow shows as empty while the stored value stays unchanged; a null
                // PatientData also yields null.
                return (PatientData?.BirthDate < BirthDatePickerBehavior.MinDate || PatientData?.BirthDate > DateTime.Today) ? 
                    (DateTime?)null :
                    PatientData?.BirthDate;
            }
            set
            {
                if (PatientData.BirthDate != value)
                {
                    PatientData.BirthDate = value;
                    RaisePropertyChanged(nameof(BirthDate));
                }
            }
        }

        private void ExecuteOk(object parameter)
        {
            // Result is set before closing so whoever reads it after the dialog closes sees the
            // outcome.
            Result = true;
            Dialog.Close();
        }

        private bool CanExecuteOk(object parameter)
        {
            return !string.IsNullOrWhiteSpace(PatientData?.LastName);
        }

        private void ExecuteCancel(object parameter)
        {
            Result = false;
            Dialog.Close();
        }
    }

}
