/*
 * Drives a WPF patient browser dialog. It loads patients from IPatientBaseAPI through an items
 * provider chosen by ViewMode (search or recent), tracks a selected patient and its details, and
 * offers commands to select, add, edit, delete, link, unlink and merge patients and to edit
 * comments. PatientList is only replaced in RefreshPatientList, reached through
 * GetPatientsForList; that method also sets SelectedPatient, whose setter reloads details and
 * raises the notifications the view and commands rely on. SearchText, ShowAllPatients and
 * SearchGuid steer searching, and SearchGuid picks the patient to select on the next DoSearch
 * before being reset. Five nested commands listen to PropertyChanged to refresh CanExecute and are
 * unsubscribed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Ui.DataVirtualization;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
	public class PatientBrowserViewModel : PatientBaseViewModelBase, IDisposable
	{
		private readonly IPatientBaseAPI _patientBaseApi;

		private readonly SelectPatientCommandImpl _selectPatientCommand;
		private readonly SaveCommentCommandImpl   _saveCommentCommand;
		private readonly CancelCommandImpl        _cancelCommand;
		private readonly AddPatientCommandImpl    _addPatientCommand;
		private readonly DeletePatientCommandImpl _deletePatientCommand;
		private readonly EditPatientCommandImpl   _editPatientCommand;
		private readonly EditCommentCommandImpl   _editCommentCommand;

		private IPatientBasePatient?                 _selectedPatient;
		private IPatientBasePatientDataContainer?    _selectedPatientDetails;
		private ViewMode                             _viewMode;
		private ClientViewMode                       _clientViewMode;
		/// <summary>
		/// Starts true so a freshly selected patient shows comments read-only until
		/// EditCommentCommand runs.
		/// </summary>
		private bool                                 _commentsAreReadOnly = true;
		private bool                                 _showAllPatients;
		/// <summary>
		/// Has no initializer, so it holds null until the constructor assigns empty text.
		/// </summary>
		private string                               _searchText;
		private Zenrovio.Shared.Controls.WPF.SearchMode _searchMode = Zenrovio.Shared.Controls.WPF.SearchMode.WholeWordsStartsWith;

		/// <summary>
		/// The commands must be created before SearchText is assigned. That assignment can trigger
		/// the first load, which sets SelectedPatient, and the SelectedPatient setter casts
		/// LinkClientCommand to DelegateCommand and calls it.
		/// </summary>
		public PatientBrowserViewModel(IPatientBaseAPI patientBaseApi)
		{
			// Fixed once at construction from the shared PatientBaseRoot flag; later changes to
			// the flag do not update this property.
			ClientViewMode = PatientBaseRoot.Instance.IsPatientBrowserSessionSelectionEnabled
							 ? ClientViewMode.Searchable
							 : ClientViewMode.Disabled;
			_patientBaseApi = patientBaseApi;

			MergeClientCommand  = new DelegateCommand(ExecuteMergeClient);
			UnlinkClientCommand = new DelegateCommand(ExecuteUnlinkClient);
			LinkClientCommand   = new DelegateCommand(ExecuteLinkClient, CanExecuteLinkClient);

			_selectPatientCommand = new SelectPatientCommandImpl(this);
			_saveCommentCommand   = new SaveCommentCommandImpl(this);
			_cancelCommand        = new CancelCommandImpl(this);
			_addPatientCommand    = new AddPatientCommandImpl(this);
			_deletePatientCommand = new DeletePatientCommandImpl(this);
			_editCommentCommand   = new EditCommentCommandImpl(this);
			_editPatientCommand   = new EditPatientCommandImpl(this);

			// Changing the unset field to empty text goes through the setter, which runs DoSearch,
			// so the constructor performs the first list load.
			SearchText = string.Empty;
			SearchGuid = Guid.Empty;
		}

		/// <summary>
		/// Only the five commands that subscribe to PropertyChanged are disposed; CancelCommandImpl
		/// and AddPatientCommandImpl hold no subscription.
		/// </summary>
		public void Dispose()
		{
			_selectPatientCommand.Dispose();
			_saveCommentCommand.Dispose();
			_deletePatientCommand.Dispose();
			_editCommentCommand.Dispose();
			_editPatientCommand.Dispose();
		}

		public ObservableCollection<IPatientBasePatient> PatientList { get; private set; }
		
		public string SearchText
		{
			get
			{
				return _searchText;
			}
			set
			{
				// Only a change to null or empty text searches here. Non-empty text is stored
				// without searching and is used by the next DoSearch call, for example from
				// ViewMode or ShowAllPatients.
				if (SetProperty(ref _searchText, value, nameof(SearchText)) &&
					string.IsNullOrEmpty(value))
				{
					DoSearch(value);
				}
			}
		}

		/// <summary>
		/// Consumed once: DoSearch passes it to the provider as the patient to select, then resets
		/// it to Guid.Empty.
		/// </summary>
		public Guid SearchGuid { get; private set; }

		public bool CanDeletePatient
		{
			get
			{
				// Patients with a parent cannot be deleted, edited, linked or selected; the same
				// HasParent test guards each of these.
				return SelectedPatient != null && !SelectedPatient.HasParent;
			}
		}

		public bool CanSelectPatientSession
		{
			get
			{
				return PatientBaseRoot.Instance.IsPatientBrowserSessionSelectionEnabled;
			}
		}

		public bool CanEditPatient
		{
			get
			{
				return SelectedPatient != null && !SelectedPatient.HasParent;
			}
		}

		public bool CanEditPatientComment
		{
			get
			{
				// True only before comment editing starts, so it and CanSavePatientComment are
				// never both true; the CommentsAreReadOnly setter re-raises both.
				return SelectedPatient != null && !SelectedPatient.HasParent && CommentsAreReadOnly;
			}
		}

		public bool CanSavePatientComment
		{
			get
			{
				return !CommentsAreReadOnly && SelectedPatient != null && !SelectedPatient.HasParent;
			}
		}

		public Visibility ShowPatientDetails
		{
			get
			{
				if (SelectedPatient == null)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}

		public Visibility ShowSessions
		{
			get
			{
				if (SelectedPatient == null || !CanSelectPatientSession)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}

		public Visibility NoPatientMessageVisibility
		{
			get
			{
				if (SelectedPatient != null)
				{
					return Visibility.Hidden;
				}
				return Visibility.Visible;
			}
		}

		public IEnumerable<IPatientBaseSession>? PatientSessions
		{
			get
			{
				if (SelectedPatient != null && CanSelectPatientSession)
				{
					// Sessions are returned in reverse of the order the patient object holds them.
					return SelectedPatient.Sessions.Reverse();
				}

				return null;
			}
		}

		public string DisplayCountMessage
		{
			get
			{
				// The default format covers every ViewMode other than Search and Recent; a null
				// PatientList is shown as a count of 0.
				var dcMsg = string.Format( CultureInfo.InvariantCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000022_), PatientList == null ? 0 : PatientList.Count);

				if (_viewMode == ViewMode.Search)
				{
					dcMsg = string.Format( CultureInfo.InvariantCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000010_), PatientList == null ? 0 : PatientList.Count);
				}
				else if (_viewMode == ViewMode.Recent)
				{
					dcMsg = string.Format( CultureInfo.InvariantCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000011_), PatientList == null ? 0 : PatientList.Count);
				}

				return dcMsg;
			}
		}

		public int DisplayCount
		{
			get
			{
				if (PatientList != null)
				{
					return PatientList.Count;
				}
				return 0;
			}
		}

		public IPatientBasePatient? SelectedPatient
		{
			get
			{
				return _selectedPatient;
			}
			set
			{
				// Non-null selection shows a wait cursor while details load and resets comments to
				// read-only, so an unfinished comment edit on the previous patient is dropped.
				if (value != null)
				{
					try
					{
						ApplicationCursorManager.SetCursor(CursorType.Wait);
						_selectedPatient = value;

						CommentsAreReadOnly = true;
						RefreshPatientDetails();
						SignalChangePropertiesOnSelectedPatientChange();
					}
					finally
					{
						ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
					}
				}
				else
				{
					// Clearing the selection also clears the details, so the detail panel and the
					// delete and link checks see no patient.
					_selectedPatient = value;

					SelectedPatientDetails = null;
					SignalChangePropertiesOnSelectedPatientChange();
				}

				((DelegateCommand)LinkClientCommand).FireCanExecuteChanged();
				RaisePropertyChanged(nameof(ShowSessions));
				RaisePropertyChanged(nameof(SelectedPatient));
			}
		}

		public IPatientBasePatientDataContainer? SelectedPatientDetails
		{
			get
			{
				return _selectedPatientDetails;
			}
			private set
			{
				SetProperty(ref _selectedPatientDetails, value, nameof(SelectedPatientDetails));
			}
		}

		public bool CommentsAreReadOnly
		{
			get
			{
				return _commentsAreReadOnly;
			}
			set
			{
				// Notifications for CanEditPatientComment and CanSavePatientComment are raised
				// even when the value did not change; the edit and save comment commands listen
				// for those names.
				SetProperty(ref _commentsAreReadOnly, value, nameof(CommentsAreReadOnly));
				RaisePropertyChanged(nameof(CanEditPatientComment));
				RaisePropertyChanged(nameof(CanSavePatientComment));
			}
		}

		public ICommand MergeClientCommand { get; }
		public ICommand UnlinkClientCommand { get; }
		public ICommand LinkClientCommand { get; }

		public ICommand SelectPatientCommand => _selectPatientCommand;
		public ICommand CancelCommand => _cancelCommand;
		public ICommand AddPatientCommand => _addPatientCommand;
		public ICommand DeletePatientCommand => _deletePatientCommand;
		public ICommand EditPatientCommand => _editPatientCommand;
		public ICommand EditCommentCommand => _editCommentCommand;
		public ICommand SaveCommentCommand => _saveCommentCommand;

		public ViewMode ViewMode
		{
			get
			{
				return _viewMode;
			}
			set
			{
				// Recent mode clears the search text through the field, because the SearchText
				// setter would run DoSearch on empty text. Setting ShowAllPatients to false then
				// calls DoSearch, which in Recent mode loads the recent list, and the following
				// GetPatientsForList loads it once more.
				if (SetProperty(ref _viewMode, value, nameof(ViewMode)))
				{
					if (_viewMode == ViewMode.Recent)
					{
						_searchText = string.Empty;
						RaisePropertyChanged(nameof(SearchText));
						ShowAllPatients = false;
						GetPatientsForList(string.Empty, Guid.Empty);
					}
					else
					{
						// Any other mode reruns the current search text; DoSearch switches to
						// Search mode only for non-blank text or when ShowAllPatients is set.
						DoSearch(SearchText);
					}
				}
			}
		}

		public ClientViewMode ClientViewMode
		{
			get
			{
				return _clientViewMode;
			}
			set
			{
				SetProperty(ref _clientViewMode, value, nameof(ClientViewMode));
			}
		}

		public string SearchGhostText
		{
			get 
			{
				string datePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
				
				// We need to make sure we are using yyyy in the date format
				if (!datePattern.Contains("yyyy"))
				{
					int index = datePattern.IndexOf("y", 0, StringComparison.CurrentCulture);
					datePattern = datePattern.Insert(index, "yy");
				}

				return string.Format(CultureInfo.CurrentCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000012_),datePattern);
			}
		}

		public bool ShowAllPatients
		{
			get
			{
				return _showAllPatients;
			}
			set
			{
				// The field is set before any search because DoSearch reads ShowAllPatients to
				// decide whether blank text may list everyone.
				_showAllPatients = value;

				if (value)
				{
					SearchMode = SearchMode.EveryCharacterContains;

					// Switching ViewMode to Search runs DoSearch through the ViewMode setter, so
					// the explicit DoSearch is only needed when already in Search mode.
					if (ViewMode != ViewMode.Search)
					{
						ViewMode = ViewMode.Search;
					}
					else
					{
						DoSearch(SearchText);
					}
				}
				else
				{
					SearchMode = SearchMode.WholeWordsStartsWith;
					DoSearch(SearchText);
				}

				RaisePropertyChanged(nameof(ShowAllPatients));
			}
		}

		public Zenrovio.Shared.Controls.WPF.SearchMode SearchMode
		{
			get
			{
				return _searchMode;
			}
			private set
			{
				SetProperty(ref _searchMode, value, nameof(SearchMode));
			}
		}

		public bool ValidateModuleId(int moduleIdFromAction)
		{
			// Returns true at once for supported modules; otherwise it shows one of two warnings
			// and returns false.
			if (ManufacturerInfos.IsModuleDataSupported(moduleIdFromAction))
			{
				return true;
			}

			string titleText;
			string messageText;

			if (ManufacturerInfos.IsInspireModuleId(moduleIdFromAction))
			{
				titleText = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000160_);
				messageText = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000161_);
			}
			else
			{
				titleText = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000013_);
				var manufacturerName = ManufacturerInfos.Instance.GetByModuleID(moduleIdFromAction).ManufacturerName;

				if (string.IsNullOrEmpty(manufacturerName))
				{
					messageText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys._10000219_);
				}
				else
				{
					// The same manufacturer name fills both format arguments.
					messageText = string.Format(CultureInfo.CurrentCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000014_), manufacturerName, manufacturerName);
				}
			}

			SimpleCustomWpfMessageBox.Show(messageText, titleText, MessageBoxButtons.OK, CustomMessageBoxIcon.Exclamation, "ValidateModuleIdDialog", Dialog);
			return false;
		}
		
		private void ExecuteUnlinkClient(object obj)
		{
			if (obj is IPatientBasePatient patientBasePatient)
			{
				var result = SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000019_),
															PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000018_),
															MessageBoxButtons.YesNo,
															CustomMessageBoxIcon.Question,
															"UnLinkDialog",
															Dialog);

				if (result == CustomMessageBoxResult.Yes)
				{
					OnUnlinkClientConfirmed(patientBasePatient);
				}
			}
		}

		private void OnUnlinkClientConfirmed(IPatientBasePatient client)
		{
			PatientBaseRoot.Instance.DataTrackingManager.TrackClientAction("Unlink");
			_patientBaseApi.UnLinkClient(client.ID);
			// Reloads with the current search text only in Search mode and asks the provider to
			// select the unlinked client by its ID.
			GetPatientsForList(_viewMode != ViewMode.Search ? string.Empty : SearchText, client.ID);
		}

		private void ExecuteMergeClient(object obj)
		{
			if (obj is IPatientBasePatient patientBasePatient)
			{
				var result = SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000017_),
															PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000022_),
															MessageBoxButtons.YesNo,
															CustomMessageBoxIcon.Question,
															"MergeClientDialog",
															Dialog);

				if (result == CustomMessageBoxResult.Yes)
				{
					OnMergeClientConfirmed(patientBasePatient);
				}
			}
		}

		private void OnMergeClientConfirmed(IPatientBasePatient client)
		{
			PatientBaseRoot.Instance.DataTrackingManager.TrackClientAction("Merge");
			_patientBaseApi.MergeClient(client.ParentId, client.ID);
			// After merging, the reload selects the parent, which is the record kept as the merge
			// target.
			GetPatientsForList(_viewMode != ViewMode.Search ? string.Empty : SearchText, client.ParentId);
		}

		private void ExecuteLinkClient(object obj)
		{
			if (SelectedPatient != null && SelectedPatientDetails != null)
			{
				// Only runs with both a selected patient and its loaded details, which the link
				// dialog receives.
				var linkClientViewModel = new LinkClientViewModel(_patientBaseApi, SelectedPatient, SelectedPatientDetails);

				ShowModalDialog(new LinkClientView(), linkClientViewModel,
								PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000027_));

				if (linkClientViewModel.Result)
				{
					OnLinkClientConfirmed(linkClientViewModel);
				}
			}
		}

		private void OnLinkClientConfirmed(LinkClientViewModel linkClientViewModel)
		{
			PatientBaseRoot.Instance.DataTrackingManager.TrackClientAction("Link");

			// Links only when the dialog picked a patient and it differs from the selected one, so
			// a patient is never linked to itself.
			if (SelectedPatient != null &&
				linkClientViewModel != null &&
				linkClientViewModel.SelectedPatient != null &&
				SelectedPatient.ID != linkClientViewModel.SelectedPatient.ID)
			{
				_patientBaseApi.LinkClients(SelectedPatient.ID, linkClientViewModel.SelectedPatient.ID);
				GetPatientsForList(_viewMode != ViewMode.Search ? string.Empty : SearchText, SelectedPatient.ID);
			}
		}

		private bool CanExecuteLinkClient(object parameter)
		{
			return SelectedPatient != null && !SelectedPatient.HasParent;
		}

		public IPatientBaseAction? GetSessionActionWithBlobs(IPatientBaseAction actionHeader)
		{
			return _patientBaseApi.GetActionWithBlobData(actionHeader);
		}

		/// <summary>
		/// Blank text without ShowAllPatients is swapped for a fixed symbol string and leaves
		/// ViewMode as it is. Otherwise Search mode is set through the field and a notification is
		/// raised, because the ViewMode setter would call DoSearch again.
		/// </summary>
		public void DoSearch(string searchText)
		{
			if (!ShowAllPatients && string.IsNullOrWhiteSpace(searchText))
			{
				searchText = "!#%&(@$^*)";  
			}
			else if (_viewMode != ViewMode.Search)
			{
				_viewMode = ViewMode.Search;
				RaisePropertyChanged(nameof(ViewMode));
			}
			// SearchGuid selects a newly added patient once; resetting it afterwards stops later
			// searches from jumping back to that patient.
			GetPatientsForList(searchText, SearchGuid);
			SearchGuid = Guid.Empty;
		}

		private void GetPatientsForList(string searchText, Guid selectGuid)
		{
			IItemsProvider<IPatientBasePatient> patientList;

			// The provider depends on the ViewMode property, not on the text; the recent provider
			// ignores searchText and only receives the ID to select.
			if (ViewMode == ViewMode.Search)
			{
				patientList = new SearchablePatientItemsProvider(_patientBaseApi, searchText, selectGuid);
			}
			else
			{
				patientList = new RecentPatientItemsProvider(_patientBaseApi, selectGuid);
			}

			RefreshPatientList(patientList);
		}

		private void RefreshPatientList(IItemsProvider<IPatientBasePatient> patientListProvider)
		{
			ApplicationCursorManager.SetCursor(CursorType.Wait);

			//We must remove the event handler before replacing the reference to the collection
			if (PatientList != null)
			{
				PatientList.CollectionChanged -= PatientListCollectionChanged;
			}

			// All items are fetched at once with FetchRange(0, count); with a count of 0 an empty
			// collection is used instead of asking the provider for a range.
			var count = patientListProvider.FetchCount();

			PatientList = count > 0
							  ? new ObservableCollection<IPatientBasePatient>(patientListProvider.FetchRange(0, count))
							  : new ObservableCollection<IPatientBasePatient>();

			// Prefers the API's current patient, then the first entry, else null for an empty
			// list. Setting it reloads details and raises selection notifications before the new
			// list is announced.
			SelectedPatient = PatientList.FirstOrDefault(p => p.ID.Equals(_patientBaseApi?.CurrentPatient?.ID)) ??
							  PatientList.FirstOrDefault();

			// Subscribed after selection so later adds and removes keep DisplayCount and
			// DisplayCountMessage current.
			PatientList.CollectionChanged += PatientListCollectionChanged;

			RaisePropertyChanged(nameof(PatientList));
			RaisePropertyChanged(nameof(DisplayCount));
			RaisePropertyChanged(nameof(DisplayCountMessage));
			ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
		}

		public void SelectPatient()
		{
			if (SelectedPatient != null)
			{
				// If the selected patient's ParentId matches a patient in the list, the selection
				// moves to that parent before the API is told which patient was chosen.
				var result = PatientList.FirstOrDefault(p => p.ID.Equals(SelectedPatient.ParentId));

				if (result != null)
				{
					SelectedPatient = result;
				}

				_patientBaseApi.SelectPatient(SelectedPatient);
			}
		}

		private void PatientListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(DisplayCount));
			RaisePropertyChanged(nameof(DisplayCountMessage));
		}

		private void EditPatient()
		{
			if (SelectedPatient != null)
			{
				// Edits work on the raw patient data fetched from the API, not on
				// SelectedPatientDetails.
				var patientBaseRawData = _patientBaseApi.GetPatientData(SelectedPatient);
				if (patientBaseRawData != null)
				{
					var viewModel = new EditPatientViewModel(patientBaseRawData);
					ShowModalDialog(new PatientDetailsView(), viewModel,
									PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000023_),
									true, false);

					// The update is saved only if the dialog reports success, but the details are
					// reloaded after either outcome.
					if (viewModel.Result)
					{
						PatientBaseRoot.Instance.DataTrackingManager.TrackClientAction("Edit");
						_patientBaseApi.UpdatePatient(SelectedPatient, viewModel.PatientData);
					}
					// With ShowAllPatients on, the list is rebuilt and the edited patient is
					// selected again by ID, so changed names show up in the list.
					if (ShowAllPatients)
					{
						GetPatientsForList(SearchText, SelectedPatient.ID);
					}
					RefreshPatientDetails();
				}
			}
		}

		private void AddPatient()
		{
			var viewModel = new AddPatientViewModel();
			ShowModalDialog(new PatientDetailsView(), viewModel,
							PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000023_),
							true, false);

			if (viewModel.Result)
			{
				PatientBaseRoot.Instance.DataTrackingManager.TrackClientAction("New");

				// A possible duplicate only shows an information message; the patient is still
				// added.
				if (CheckForPossibleDuplicatePatient(viewModel))
				{
					SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000021_),
												   PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000020_),
												   MessageBoxButtons.OK,
												   CustomMessageBoxIcon.Information,
												   "DuplicateWarningDialog",
												   Dialog);
				}

				// When the search text already equals the new last name, it is cleared first. That
				// clear runs DoSearch through the setter, and the later assignment of the same
				// name becomes a real change that raises a notification.
				if (SearchText.Equals(viewModel.PatientData.LastName))
				{
					SearchGuid = Guid.Empty;
					SearchText = string.Empty;
				}

				// The new patient's ID is stored in SearchGuid before searching by last name, so
				// DoSearch selects that patient in the results.
				SearchGuid = _patientBaseApi.AddNewPatient(viewModel.PatientData);
				SearchText = viewModel.PatientData.LastName;

				// With ShowAllPatients on, no search runs here and SearchGuid stays set until the
				// next DoSearch.
				if (!ShowAllPatients)
				{
					DoSearch(SearchText);
				}
			}
		}

		/// <summary>
		/// Run a case insensitive compare between `null` and empty strings being equal
		/// </summary>
		/// <param name="a">first string</param>
		/// <param name="b">second string</param>
		private static bool NameAreEqual(string a, string b)
		{
			// Cover `nulls` and empty strings
			if (string.IsNullOrEmpty(a))
			{
				// Example: null and "" compare equal, while "Smith" and "SMITH" compare equal
				// through OrdinalIgnoreCase.
				return string.IsNullOrEmpty(b);
			}

			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);;
		}

		private bool CheckForPossibleDuplicatePatient(AddPatientViewModel addPatientViewModel)
		{
			// Requests a range starting at 0 with 1000 as the count and empty search text, then
			// looks for a first-name and last-name match in that result.
			var patients = _patientBaseApi.GetSearchPatientDataForRange("", 0, 1000, out var _);

			return patients.Any(patientBasePatient => 
				NameAreEqual(patientBasePatient.FirstName, addPatientViewModel.PatientData.FirstName) &&
				NameAreEqual(patientBasePatient.LastName, addPatientViewModel.PatientData.LastName));
		}

		private void UpdatePatientComments()
		{
			if (SelectedPatient != null)
			{
				var patientBaseRawData = _patientBaseApi.GetPatientData(SelectedPatient);
				if (patientBaseRawData != null)
				{
					// Only Comments is copied from the edited details onto freshly fetched raw
					// data, so other fields are saved as the API returns them.
					patientBaseRawData.Comments = SelectedPatientDetails.Comments;
					_patientBaseApi.UpdatePatient(SelectedPatient, patientBaseRawData);
				}
			}
		}

		private void DeletePatient()
		{
			if (SelectedPatient != null && SelectedPatientDetails != null)
			{
				var caption = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys._10000029_);
				var resultFormat =
					PatientBaseTranslator.GetString(
													ProFitStringEnums.ProFitPatientBaseStringKeys._10000040_);
				// The confirmation text is formatted with last name first, then first name.
				var message = string.Format(CultureInfo.InvariantCulture, resultFormat,
											SelectedPatientDetails.LastName,
											SelectedPatientDetails.FirstName);

				if (SimpleCustomWpfMessageBox.Show(message, caption, MessageBoxButtons.YesNo, CustomMessageBoxIcon.Question, "DeletePatientDialog", Dialog) == CustomMessageBoxResult.Yes)
				{
					DeactivateSelectedPatient();
				}
			}
		}

		private void DeactivateSelectedPatient()
		{
			PatientBaseRoot.Instance.DataTrackingManager.TrackClientAction("Delete");

			if (_patientBaseApi != null && SelectedPatient != null)
			{
				// The selection is cleared before reloading, and Guid.Empty lets
				// RefreshPatientList fall back to the current patient or the first entry.
				_patientBaseApi.DeactivatePatient(SelectedPatient);
				SelectedPatient = null;
				GetPatientsForList(_viewMode == ViewMode.Search ? SearchText : string.Empty, Guid.Empty);
			}
		}

		private void RefreshPatientDetails()
		{
			// Null when no patient is selected, which hides the details through
			// ShowPatientDetails.
			SelectedPatientDetails = SelectedPatient?.GetPatientDetails();
		}

		private void SignalChangePropertiesOnSelectedPatientChange()
		{
			// PatientList is re-announced as well, so bindings on the list see the new selection.
			RaisePropertyChanged(nameof(PatientList));
			RaisePropertyChanged(nameof(SelectedPatient));
			RaisePropertyChanged(nameof(ShowPatientDetails));
			RaisePropertyChanged(nameof(NoPatientMessageVisibility));
			RaisePropertyChanged(nameof(PatientSessions));
			RaisePropertyChanged(nameof(CanDeletePatient));
			RaisePropertyChanged(nameof(CanEditPatient));
		}

		private class SelectPatientCommandImpl : ICommand, IDisposable
		{
			private readonly PatientBrowserViewModel _viewModel;

			public SelectPatientCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
				// Subscribing to the view model's event lets the view model keep this command
				// alive through its handler list; Dispose removes the subscription.
				_viewModel.PropertyChanged += ViewModelPropertyChanged;
			}

			public void Dispose()
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}

			private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				// Only a SelectedPatient notification re-queries CanExecute, and the
				// SelectedPatient setter raises it on every assignment.
				if (e.PropertyName == nameof(PatientBrowserViewModel.SelectedPatient))
				{
					CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			public bool CanExecute(object parameter)
			{
				return _viewModel.SelectedPatient != null && !_viewModel.SelectedPatient.HasParent;
			}

			public event EventHandler CanExecuteChanged;

			public void Execute(object parameter)
			{
				// Order matters: SelectPatient may move the selection to the parent before the
				// dialog closes, and the resulting patient becomes the API's current patient.
				_viewModel.SelectPatient();
				_viewModel.Dialog.Close();
				if (_viewModel.SelectedPatient != null)
				{
					_viewModel._patientBaseApi.SetCurrentPatient(_viewModel.SelectedPatient);
				}
			}
		}

		private class CancelCommandImpl : ICommand
		{
			private readonly PatientBrowserViewModel _viewModel;

			public CancelCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public event EventHandler? CanExecuteChanged;

			public void Execute(object parameter)
			{
				// Clearing the selection before closing means the view model reports no patient
				// once the dialog is gone.
				_viewModel.SelectedPatient = null;
				_viewModel.Dialog.Close();
			}
		}

		private class AddPatientCommandImpl : ICommand
		{
			private readonly PatientBrowserViewModel _viewModel;

			public AddPatientCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public event EventHandler? CanExecuteChanged;

			public void Execute(object parameter)
			{
				_viewModel.AddPatient();
			}
		}

		private class EditPatientCommandImpl : ICommand, IDisposable
		{
			private readonly PatientBrowserViewModel _viewModel;

			public EditPatientCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
				_viewModel.PropertyChanged += ViewModelPropertyChanged;
			}

			public void Dispose()
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}

			private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				// Raised from SignalChangePropertiesOnSelectedPatientChange whenever the selection
				// changes.
				if (e.PropertyName == nameof(PatientBrowserViewModel.CanEditPatient))
				{
					CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			public bool CanExecute(object parameter)
			{
				return _viewModel.CanEditPatient;
			}

			public event EventHandler CanExecuteChanged;

			public void Execute(object parameter)
			{
				_viewModel.EditPatient();
			}
		}

		private class DeletePatientCommandImpl : ICommand, IDisposable
		{
			private readonly PatientBrowserViewModel _viewModel;

			public DeletePatientCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
				_viewModel.PropertyChanged += ViewModelPropertyChanged;
			}

			public void Dispose()
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}

			private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(PatientBrowserViewModel.CanDeletePatient))
				{
					CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			public bool CanExecute(object parameter)
			{
				return _viewModel.CanDeletePatient;
			}

			public event EventHandler CanExecuteChanged;

			public void Execute(object parameter)
			{
				_viewModel.DeletePatient();
			}
		}

		private class EditCommentCommandImpl : ICommand, IDisposable
		{
			private readonly PatientBrowserViewModel _viewModel;

			public EditCommentCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
				_viewModel.PropertyChanged += ViewModelPropertyChanged;
			}

			public void Dispose()
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}

			private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(PatientBrowserViewModel.CanEditPatientComment))
				{
					CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			public bool CanExecute(object parameter)
			{
				return _viewModel.CanEditPatientComment;
			}

			public event EventHandler CanExecuteChanged;

			public void Execute(object parameter)
			{
				// Leaving read-only mode raises the CanEdit and CanSave notifications, which
				// disable this command and enable SaveCommentCommand.
				_viewModel.CommentsAreReadOnly = false;
			}
		}

		private class SaveCommentCommandImpl : ICommand, IDisposable
		{
			private readonly PatientBrowserViewModel _viewModel;

			public SaveCommentCommandImpl(PatientBrowserViewModel viewModel)
			{
				_viewModel = viewModel;
				_viewModel.PropertyChanged += ViewModelPropertyChanged;
			}

			public void Dispose()
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}

			private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(PatientBrowserViewModel.CanSavePatientComment))
				{
					CanExecuteChanged?.Invoke(this, EventArgs.Empty);
				}
			}

			public bool CanExecute(object parameter)
			{
				return _viewModel.CanSavePatientComment;
			}

			public event EventHandler CanExecuteChanged;

			public void Execute(object obj)
			{
				// Comments are written first and read-only mode is restored afterwards, which
				// switches the commands back the other way.
				_viewModel.UpdatePatientComments();
				_viewModel.CommentsAreReadOnly = true;
			}
		}
	}
}
