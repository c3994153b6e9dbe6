/*
 * Backs the dialog that identifies an offline patient, either by choosing among candidates or by
 * typing details. With candidates, fields are prefilled from the first one and inputs the
 * candidates agree on are hidden; with none, name fields and a birth date picker are shown. OK and
 * Cancel store Result and raise CloseCommandExecuted, after which the host reads Result and the
 * OfflinePatient built from the current fields.
 */
using System;
using System.Globalization;
using System.Linq;

using ProFit.Application.FittingLogicCore;
using ProFit.OfficeSystem;

using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;

using PRINOZO.VirtualFitting.ComponentFramework.Data;

using ProFit.Framework.Components;
using ProFit.OfficeSystem.OfficeSystem;

using ProFitStringEnums;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public class OfflinePatientDetailsViewModel : BaseNotifyPropertyChanged
    {
        #region Member Variables

        private string _firstName;
        private string _lastName;
        private DateTime? _birthDate;
        private PatientAgeGroup _patientAgeGroup;
        private OfficeSystemClientGender _gender;
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        #endregion //Member Variables

        #region Constructors

        /// <summary>
        /// The visibility flags and instructions are get-only and set only here, so the form layout
        /// is fixed once constructed.
        /// </summary>
        public OfflinePatientDetailsViewModel(IReadOnlyPair<OfflinePatient> potentialOfflinePatients)
        {
            _okCommand = new DelegateCommand(this.ExecuteOK);
            _cancelCommand = new DelegateCommand(this.ExecuteCancel);

            if (potentialOfflinePatients != null && potentialOfflinePatients.Any())
            {
                var firstPatient = potentialOfflinePatients.First();
                this.FirstName = firstPatient.FirstName;
                this.LastName = firstPatient.LastName;
                // In candidate mode no exact birth date is kept; only the age group derived from
                // the first candidate's birth date is prefilled, and gender starts as Undefined.
                this.BirthDate = default(DateTime?);
                this.PatientAgeGroup = BirthDateManager.PatientAgeGroupFromBirthDate(firstPatient.BirthDate);
                this.Gender = OfficeSystemClientGender.Undefined;

                // Name fields appear only if the candidates have at least two different full
                // names; e.g. two entries both named Ann Lee keep them hidden.
                this.ShowNameFields = potentialOfflinePatients.Select((x) => x.FullName).Distinct().Count() > 1;
                this.ShowDatePicker = false;
                // The age group combo appears when at least one candidate's birth date maps to a
                // non-default age group.
                this.ShowPatientAgeGroupComboBox = potentialOfflinePatients.Select((x) => BirthDateManager.PatientAgeGroupFromBirthDate(x.BirthDate)).Any((x => x != default(PatientAgeGroup)));
                this.Instructions = UITranslator.GetString(ProFitStringKeys.SelectPatient);
            }
            else
            {
                this.ShowNameFields = true;
                this.ShowDatePicker = true;
                this.ShowPatientAgeGroupComboBox = false;
                this.Instructions = UITranslator.GetString(ProFitStringKeys.EnterPatientDetails);
            }
        }

        #endregion Constructors

        #region Properties
        public event EventHandler CloseCommandExecuted;

        public DialogResult Result { get; set; }

        /// <summary>
        /// Builds a new object on each read. The name is "First Last" in the current culture, so a
        /// missing last name leaves a trailing space; when the date picker is hidden the age group
        /// is passed, otherwise the nullable birth date.
        /// </summary>
        public OfflinePatient OfflinePatient
        {
            get
            {
                if (!this.ShowDatePicker)
                {
                    return new OfflinePatient(string.Format(CultureInfo.CurrentCulture, "{0} {1}", this.FirstName, this.LastName), this.PatientAgeGroup, this.Gender);
                }
                else
                {
                    return new OfflinePatient(string.Format(CultureInfo.CurrentCulture, "{0} {1}", this.FirstName, this.LastName), this.BirthDate, this.Gender);
                }
            }
        }

        public bool ShowNameFields { get; }
        public bool ShowDatePicker { get; }
        public bool ShowPatientAgeGroupComboBox { get; }
        public string Instructions { get; }

        public string FirstName
        {
            get
            {
                return _firstName;
            }

            set
            {
                SetProperty(ref _firstName, value);
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }

            set
            {
                SetProperty(ref _lastName, value);
            }
        }

        public DateTime? BirthDate
        {
            get
            {
                return _birthDate;
            }

            set
            {
                SetProperty(ref _birthDate, value);
            }
        }

        public PatientAgeGroup PatientAgeGroup
        {
            get
            {
                return _patientAgeGroup;
            }

            set
            {
                SetProperty(ref _patientAgeGroup, value);
            }
        }

        public OfficeSystemClientGender Gender
        {
            get
            {
                return _gender;
            }

            set
            {
                SetProperty(ref _gender, value);
            }
        }

        public DelegateCommand OkCommand
        {
            get { return _okCommand; }
            set { SetProperty(ref _okCommand, value); }
        }

        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set { SetProperty(ref _cancelCommand, value); }
        }


        /// <summary>
        /// Result is set before the event is raised, so handlers that close the dialog already see
        /// the outcome.
        /// </summary>
        private void ExecuteOK(object obj)
        {
            this.Result = DialogResult.OK;
            this.FireCloseCommandExecuted();
        }

        private void ExecuteCancel(object obj)
        {
            this.Result = DialogResult.Canceled;
            this.FireCloseCommandExecuted();
        }

        private void FireCloseCommandExecuted()
        {
            this.CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
        }
        #endregion //Properties
    }
}
