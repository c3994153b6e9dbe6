/*
 * Backs a dialog that picks a patient to link under a given parent client. The constructor loads
 * the list for an empty search text, and DoSearch reloads it through a
 * LinkablePatientItemsProvider, which also supplies the count shown in DisplayCountMessage.
 * Setting SelectedPatient builds a one-child preview under PreviewLinkParent, loads that patient's
 * details through the API and re-evaluates OkCommand. Ok and Cancel both clear SearchText, set
 * Result to true or false and close Dialog, so Result tells whether the dialog ended with Ok.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
	public class LinkClientViewModel : PatientBaseViewModelBase
	{

		private IPatientBasePatient _selectedPatient;
		private IPatientBasePatientDataContainer _selectedPatientDetails;
        public IPatientBaseAPI PatientBaseApi;

		public LinkClientViewModel
		(	IPatientBaseAPI patientBaseApi
		,	IPatientBasePatient parentClient
		,	IPatientBasePatientDataContainer parentClientDetails
		)
		{
			PatientBaseApi = patientBaseApi;
			SearchText = string.Empty;
			ParentClient = parentClient;
            ParentClientDetails = parentClientDetails;

			this.OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
			this.CancelCommand = new DelegateCommand(ExecuteCancel);

			// ParentClient is already set here because the provider receives it, and it must not
			// be null, since the preview below reads its fields.
			GetPatientsForList(string.Empty);

			PreviewLinkParent = new PreviewLinkPatient
			{
				FirstName = ParentClient.FirstName,
				LastName = ParentClient.LastName,
				BirthDate = ParentClient.BirthDate,
				Children = ParentClient.Children
			};
		}

		public ICommand OkCommand { get; }
	
		public ICommand CancelCommand { get; }
	
		public bool Result { get; private set; }
	
		private int _displayCount;
	
		/// <summary>
		/// Recomputed on every read from the translated template and DisplayCount under the
		/// invariant culture, which is why the DisplayCount setter also raises a notice for this
		/// property.
		/// </summary>
		public string DisplayCountMessage { get { return string.Format(CultureInfo.InvariantCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.SearchDisplayCount), DisplayCount); } }
		public int DisplayCount {
			get { return _displayCount; }
			set
			{
				// An unchanged count raises no notifications.
				if (value==_displayCount)
				{
					return;
				}
				_displayCount = value; 
				RaisePropertyChanged("DisplayCount");
				RaisePropertyChanged("DisplayCountMessage");
			}
		}
	
		#region Properties

		public IPatientBasePatient ParentClient { get; set; }
        public IPatientBasePatientDataContainer ParentClientDetails { get; set; }

		public PreviewLinkPatient PreviewLinkParent { get; set; }

		public ICollection<PreviewLinkPatient> PreviewPatientList
		{
			// Builds a new one-item list on each read, so bindings get a fresh collection after
			// SelectedPatient raises the PreviewPatientList notice.
			get { return new List<PreviewLinkPatient> { PreviewLinkParent }; }
		}

        public IEnumerable<IPatientBasePatient> PatientList { get; private set; }

		public string SearchText { get; set; }

		public IPatientBasePatient SelectedPatient
		{
			get { return _selectedPatient; }
			set
			{
				_selectedPatient = value;

				//if selecting the parent or no client, clear the selected child preview patient
				if(_selectedPatient!=null && _selectedPatient.ID != ParentClient.ID)
				{
					var linkableChildCandidate = new PreviewLinkPatient();
					linkableChildCandidate.FirstName = _selectedPatient.FirstName;
                    linkableChildCandidate.LastName = _selectedPatient.LastName;
					linkableChildCandidate.BirthDate = _selectedPatient.BirthDate;
                    linkableChildCandidate.HasParent = true;
					linkableChildCandidate.IsSelected = true;
					// Replaces any earlier candidate, so the parent preview holds at most one link
					// child; HasParent and IsSelected are set on it for display.
					PreviewLinkParent.PreviewLinkChild = linkableChildCandidate;
				}
				else
				{
					PreviewLinkParent.PreviewLinkChild = null;
				}
                
				RaisePropertyChanged("SelectedPatient");
				// When the selection becomes null, SelectedPatientDetails keeps its previous
				// value, because RefreshPatientDetails only loads details for a non-null patient.
				RefreshPatientDetails();

				RaisePropertyChanged("PreviewLinkParent");
				// After these notices, OkCommand re-queries CanExecuteOk, so Ok is enabled only
				// while a patient is selected.
				RaisePropertyChanged("PreviewPatientList");
				((DelegateCommand)OkCommand).FireCanExecuteChanged();
			}
		}

		public IPatientBasePatientDataContainer SelectedPatientDetails
		{
			get { return _selectedPatientDetails; }
			private set
			{
				_selectedPatientDetails = value;
				RaisePropertyChanged("SelectedPatientDetails");
			}
		}

		#endregion //Properties

		#region Command functions

		private void ExecuteOk(object parameter)
		{
			this.SearchText = string.Empty;
			Result = true;
			// Dialog is not assigned in this class and must be set before Ok or Cancel runs.
			this.Dialog.Close();
		}

		private void ExecuteCancel(object parameter)
		{
			this.SearchText = string.Empty;
			Result = false;
			this.Dialog.Close();
		}
		private bool CanExecuteOk(object parameter)
		{
			return SelectedPatient != null;
		}

		#endregion

		#region SearchFunctions

		public void DoSearch(string searchText)
		{
			GetPatientsForList(searchText);
		}

		private void GetPatientsForList(string searchText)
		{
			IItemsProvider<IPatientBasePatient> patientListProvider = new LinkablePatientItemsProvider(PatientBaseApi, searchText, this.ParentClient);
			RefreshPatientList(patientListProvider);
		}

        private void RefreshPatientList(IItemsProvider<IPatientBasePatient> patientListProvider)
        {
            // The count is fetched first and then the whole range from index 0, so PatientList
            // holds every item the provider reports in one list rather than in pages.
            int setCount = patientListProvider.FetchCount();
            this.PatientList = new List<IPatientBasePatient>(patientListProvider.FetchRange(0, setCount));
			if (patientListProvider is LinkablePatientItemsProvider)
			{
				// DisplayCount is taken from GetLinkableCount rather than from setCount.
				this.DisplayCount = (patientListProvider as LinkablePatientItemsProvider).GetLinkableCount();
			}
			// PatientList has a private setter with no notification, so the change is raised here
			// after the list is replaced.
			RaisePropertyChanged("PatientList");
        }

        private void RefreshPatientDetails()
		{
			if (SelectedPatient != null)
			{
				SelectedPatientDetails = PatientBaseApi.GetPatientData(SelectedPatient);
			}
		}

		#endregion
	}
}
