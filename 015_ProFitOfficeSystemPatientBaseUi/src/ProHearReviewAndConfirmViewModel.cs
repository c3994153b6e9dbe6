/*
 * Sums up the preview list from an import for the review dialog: the total count, counts split by
 * ImportedFromPh, and a duplicate count taken from patients with linked children. The full list is
 * loaded for display. OK and Cancel set Result and close the dialog; the caller reads Result after
 * the modal dialog returns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class ProHearReviewAndConfirmViewModel : PatientBaseViewModelBase
    {
        public ProHearReviewAndConfirmViewModel(string proHearDbPath, IList<IPatientBasePatient> importList)
        {
            // A null or empty list gives false; with a null list PatientList stays null and every
            // count stays 0.
            HasPatientRecords = (importList != null && importList.Count > 0);

            ProHearPatientRecords = 0;
            var duplicateCount = 0;

            if (importList != null)
            {
                foreach (var pat in importList)
                {
                    if (pat.HasChildren)
                    {
                        // A patient with children counts itself plus each child; a parent with two
                        // children adds 3. The sum is also stored as ImportLinkedClientCount.
                        duplicateCount += 1 + pat.Children.Count;
                    }
                }
                TotalPatientRecords = importList.Count;
                // Local and ProHear counts split on ImportedFromPh, so together they always equal
                // TotalPatientRecords.
                LocalPatientRecords = importList.Count(patientBasePatient => !patientBasePatient.ImportedFromPh);

                ProHearPatientRecords = importList.Count(patientBasePatient => patientBasePatient.ImportedFromPh);

                var patientProvider = new ProHearImportPatientItemsProvider(importList);
                // The provider is asked for its count and then for the whole range from 0, so
                // every patient is loaded at once.
                var patientFetchCount = patientProvider.FetchCount();
                PatientList = new ObservableCollection<IPatientBasePatient>(
                    patientProvider.FetchRange(0, patientFetchCount));

            }
            HasDuplicateRecords = duplicateCount > 0;

            PatientBaseRoot.Instance.DataTrackingManager.ImportLinkedClientCount = duplicateCount;

            ProHearDbLocation = proHearDbPath;

            OkCommand = new DelegateCommand(ExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);

        }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public bool Result { get; private set; }

        public bool HasPatientRecords { get; private set; }


        public int ProHearPatientRecords { get; private set; }

        public bool HasDuplicateRecords { get; private set; }


        public int LocalPatientRecords { get; private set; }


        public int TotalPatientRecords { get; private set; }

        public string ProHearDbLocation { get; private set; }

        public ObservableCollection<IPatientBasePatient> PatientList { get; private set; }


        private void ExecuteOk(object parameter)
        {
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
