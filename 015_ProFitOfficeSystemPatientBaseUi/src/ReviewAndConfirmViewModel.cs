/*
 * Prepares the review step before a cloud join. On construction it loads every cloud import
 * patient through an items provider in a single range and counts the clients linked to them. It
 * then splits the total into local and cloud record counts and stores those figures in the shared
 * DataTrackingManager. OK and Cancel only set Result and close the dialog.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System.Windows;
using System.Windows.Input;

using Zenrovio.Shared.Framework.MVVM;
using ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;
using System.Collections.ObjectModel;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public class ReviewAndConfirmViewModel : PatientBaseViewModelBase
	{
		#region Fields
		private readonly SqlDatabaseManager _sqlDbManager;
		#endregion

		#region Constructor(s)
		public ReviewAndConfirmViewModel(SqlDatabaseManager sqlDbManager)
		{
			_sqlDbManager = sqlDbManager;
			this.OkCommand = new DelegateCommand(this.ExecuteOk);
			this.CancelCommand = new DelegateCommand(this.ExecuteCancel);
			
			IItemsProvider<IPatientBasePatient> cloudSourceItemsProvider = new CloudImportPatientItemsProvider(sqlDbManager);
			int count = cloudSourceItemsProvider.FetchCount();
			// The range 0 to count fetches the whole list at once rather than page by page.
			this.PatientList = new ObservableCollection<IPatientBasePatient>(cloudSourceItemsProvider.FetchRange(0, count));
			this.HasPatientRecords = this.PatientList.Count > 0;

			int clientCount = 0;

			//Count Clients linked to patients
			foreach (IPatientBasePatient p in this.PatientList)
			{
				// A patient with children counts once for itself plus once for each child. For
				// example, one patient with 3 children adds 4, and a patient without children adds
				// nothing.
				if (p.HasChildren)
				{
					clientCount++;
					clientCount += p.Children.Count;
				}
			}

			// The local figure comes from a single preview query with start 1 and count 1; only
			// its LocalCount is used.
			this.LocalPatientRecords = GetPreviewLocalDataCount(1, 1);
			this.TotalPatientRecords = cloudSourceItemsProvider.FetchCount();
			// Cloud-only records are whatever the total does not cover locally; for example, 120
			// total and 20 local give 100.
			this.CloudPatientRecords = this.TotalPatientRecords - this.LocalPatientRecords;

            PatientBaseRoot.Instance.DataTrackingManager.CloudRecordCount = this.CloudPatientRecords;
            PatientBaseRoot.Instance.DataTrackingManager.JoinCloudLocalRecordCount = this.LocalPatientRecords;
            PatientBaseRoot.Instance.DataTrackingManager.JoinCloudLinkedClientCount = clientCount;
		}

        public int GetPreviewLocalDataCount(int start, int count) {
            int localDataCount = 0;
            ISearchResult previewDataSearchResult = _sqlDbManager.GetPreviewData(start, count);

            // A null search result counts as zero local records.
            if (previewDataSearchResult != null) {
                localDataCount = previewDataSearchResult.LocalCount;
            }

            return localDataCount;
        }
		#endregion

		#region Properties

		public ObservableCollection<IPatientBasePatient> PatientList { get; }
		public bool HasPatientRecords { get; }
		public int CloudPatientRecords { get; }
		public int LocalPatientRecords { get; }
		public int TotalPatientRecords { get; }
		public ICommand OkCommand { get; }
		public ICommand CancelCommand { get; }

		public bool Result { get; private set; }

		#endregion

		#region Methods

		private void ExecuteOk(object parameter)
		{
			this.Result = true;
			((Window)this.Dialog).Close();
		}

		private void ExecuteCancel(object parameter)
		{
			this.Result = false;
			((Window)this.Dialog).Close();
		}
		#endregion

	}
}
