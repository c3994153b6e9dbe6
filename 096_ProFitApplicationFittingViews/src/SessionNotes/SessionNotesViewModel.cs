/*
 * Presents a fitting session's notes as a bindable view model: the adjustments made this session,
 * grouped by feature, free-text topics the user can add or remove, topics carried over from the
 * previous visit, and free-form notes. Child view models are built from the shared
 * SessionNotesModel through the Populate helpers. RefreshChildViewModels rebuilds the adjustment
 * lists every time the view activates or the adjustment engine reports updates, but rebuilds
 * topics only after the session type changes. SetInactive saves which groups and topics are
 * expanded, keyed by feature and topic id, and SetActive restores those states after the rebuild.
 * Availability of the select, deselect, collapse and expand buttons is recomputed from the
 * adjustment and topic counts and an app setting.
 */
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.SessionNotes
{
    /// <summary>
    /// MEF exports a single shared instance of this view model, so its caches and event
    /// subscriptions last across activations rather than being recreated per view.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SessionNotesViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Flat list of every adjustment view model, cleared and refilled in place on each refresh;
        /// the same list instance is passed to every topic view model and is the source for the
        /// feature groups.
        /// </summary>
        private readonly List<SessionAdjustmentViewModel> _sessionAdjustmentViewModels = new List<SessionAdjustmentViewModel>();
        private readonly List<LastVisitTopicViewModel> _lastVisitTopics = new List<LastVisitTopicViewModel>();
        private readonly ObservableCollectionEx<SessionAdjustmentGroupViewModel> _sessionAdjustmentGroupViewModels = new ObservableCollectionEx<SessionAdjustmentGroupViewModel>();
        private readonly ObservableCollectionEx<SessionTopicViewModel> _sessionTopicViewModels = new ObservableCollectionEx<SessionTopicViewModel>();
        /// <summary>
        /// Expanded state of each adjustment group, captured in SetInactive and reapplied in
        /// SetActive because the groups are rebuilt as new objects on activation.
        /// </summary>
        private readonly Dictionary<SessionNotesFeature, bool> _adjustmentGroupExpanderStateCache = new Dictionary<SessionNotesFeature, bool>();
        /// <summary>
        /// Expanded state of each topic, keyed by topic id, captured and restored the same way as
        /// the group states.
        /// </summary>
        private readonly Dictionary<Guid, bool> _topicExpanderStateCache = new Dictionary<Guid, bool>();
        /// <summary>
        /// Bound once at construction to the session notes of the current fitting model; every read
        /// and write in this class goes through this instance.
        /// </summary>
        private readonly SessionNotesModel _sessionNotes = AppController.Instance.SessionController.FittingController.Model.SessionNotes;
        private readonly HiddenUserPreferencesFacade _hiddenUserPrefs = new HiddenUserPreferencesFacade();

        private readonly DelegateCommand _answerLastVisitTopicCommand;
        private readonly DelegateCommand _removeTopicCommand;
        private readonly SessionNotesSelectionManager _selectionManager;

        private ButtonViewModel _oldSelectAllAdjustmentsButtonViewModel;
        private ButtonViewModel _oldDeselectAllAdjustmentsButtonViewModel;
        private ButtonViewModel _selectAllAdjustmentsButtonViewModel;
        private ButtonViewModel _deselectAllAdjustmentsButtonViewModel;
        private ButtonViewModel _collapseAllAdjustmentGroupsButtonViewModel;
        private ButtonViewModel _expandAllAdjustmentGroupsButtonViewModel;
        private DelegateCommand _saveTopicCommand;
        private ButtonViewModel _collapseAllTopicsButtonViewModel;
        private ButtonViewModel _expandAllTopicsButtonViewModel;

        /// <summary>
        /// Starts true so the first refresh also rebuilds topics; set again whenever the fitting
        /// session type changes.
        /// </summary>
        private bool _needsFullRefresh = true;
        private string _enterTopicTextBoxText = string.Empty;

        public SessionNotesExportViewModel ExportViewModel { get; } = new SessionNotesExportViewModel("View");

        [ImportingConstructor]
        public SessionNotesViewModel(IFittingViewModelContext context) : base(context)
        {
            // The selection manager receives this instance and is handed to every adjustment,
            // group and topic view model, so they all share one selection state.
            _selectionManager = new SessionNotesSelectionManager(this);
            _answerLastVisitTopicCommand = new DelegateCommand(obj =>
            {
                if (obj is LastVisitTopicViewModel lastVisitTopic)
                {
                    // Only a prior topic still in the Unknown state is copied into this session as
                    // a new topic; the banner properties are raised either way so the view
                    // re-reads them.
                    if (lastVisitTopic.Topic.State == SessionTopicState.Unknown)
                    {
                        AddTopic(new SessionTopicModel(lastVisitTopic.Topic));
                    }

                    OnPropertyChanged(nameof(AnyUnansweredLastVisitTopics));
                    OnPropertyChanged(nameof(IsUnansweredLastVisitTopicsBannerForceHidden));
                }
            }, CanExecuteNonReadOnlyCommand);
            _removeTopicCommand = new DelegateCommand(obj =>
            {
                if (obj is SessionTopicViewModel sessionTopic)
                {
                    RemoveTopic(sessionTopic);
                }
            }, CanExecuteNonReadOnlyCommand);

            // Last-visit topics must be filled before session topics, because each session topic
            // looks up its prior topic by PriorId in _lastVisitTopics.
            PopulateLastVisitTopics(_lastVisitTopics.Add);
            PopulateSessionTopics(_sessionTopicViewModels.Add);

            // Session-type changes are the only trigger for a full rebuild of topics; see
            // SessionController_FittingSessionTypeChanged.
            AppController.Instance.SessionController.FittingSessionTypeChanged += SessionController_FittingSessionTypeChanged;
        }

        /// <summary>
        /// Shared CanExecute for commands that change the notes, so they are disabled while the
        /// notes are read-only.
        /// </summary>
        private bool CanExecuteNonReadOnlyCommand(object o) => !IsReadOnly;

        private void SessionController_FittingSessionTypeChanged(object sender, EventArgs e)
        {
            // The flag is set even while inactive, so the next SetActive performs the full rebuild
            // instead of an immediate one.
            _needsFullRefresh = true;

            if (IsActive)
            {
                RefreshChildViewModels();
            }
        }

        protected override void SetActive()
        {
            base.SetActive();

            // The subscription lasts only while the view is active and is removed in SetInactive,
            // so engine updates don't rebuild lists for a hidden view.
            AppController.Instance.SessionController.FittingController.Model.FittingDataManager.AdjustmentEngine.UpdatesProcessed += AdjustmentEngine_UpdatesProcessed;
            RefreshChildViewModels();

            // Groups whose feature no longer appears after the rebuild are skipped, and new groups
            // keep whatever expanded state they were created with.
            foreach (KeyValuePair<SessionNotesFeature, bool> adjustmentGroupExpanderState in _adjustmentGroupExpanderStateCache)
            {
                SessionAdjustmentGroupViewModel adjustmentGroupViewModel = _sessionAdjustmentGroupViewModels.FirstOrDefault(x => x.Feature == adjustmentGroupExpanderState.Key);
                if (adjustmentGroupViewModel != null)
                {
                    adjustmentGroupViewModel.IsExpanded = adjustmentGroupExpanderState.Value;
                }
            }
            foreach (KeyValuePair<Guid, bool> topicExpanderState in _topicExpanderStateCache)
            {
                SessionTopicViewModel topicViewModel = _sessionTopicViewModels.FirstOrDefault(x => x.Id == topicExpanderState.Key);
                if (topicViewModel != null)
                {
                    topicViewModel.IsExpanded = topicExpanderState.Value;
                }
            }

            //AnyAdjustments must be raised *AFTER* the _adjustmentGroupExpanderStateCache usage so we don't trigger
            //the auto-focus behavior.
            OnPropertyChanged(nameof(AnyAdjustments));

            // Run last so availability reflects the freshly rebuilt lists.
            RefreshUtilityButtonAvailability();
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            AppController.Instance.SessionController.FittingController.Model.FittingDataManager.AdjustmentEngine.UpdatesProcessed -= AdjustmentEngine_UpdatesProcessed;

            // The caches are cleared before being refilled, so they hold only the states from the
            // most recent deactivation. Group features are unique because the groups come from
            // GroupBy.
            _adjustmentGroupExpanderStateCache.Clear();
            _topicExpanderStateCache.Clear();
            foreach (SessionAdjustmentGroupViewModel adjustmentGroup in _sessionAdjustmentGroupViewModels)
            {
                _adjustmentGroupExpanderStateCache.Add(adjustmentGroup.Feature, adjustmentGroup.IsExpanded);
            }
            foreach (SessionTopicViewModel topic in _sessionTopicViewModels)
            {
                _topicExpanderStateCache.Add(topic.Id, topic.IsExpanded);
            }
        }

        private void AdjustmentEngine_UpdatesProcessed(object sender, EventArgs e)
        {
            // The engine event may arrive off the UI thread; BeginInvoke queues the rebuild on the
            // WPF dispatcher asynchronously so the observable collections are only touched there.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                RefreshChildViewModels();
            }));
        }

        private void RefreshChildViewModels()
        {
            // Session topics and last-visits shouldn't change tab to tab within a session.
            // They are only rebuilt when a full refresh is needed.
            // Session adjustments and their groups need to be refreshed every time on the other hand; they change tab to tab.

            _sessionAdjustmentViewModels.Clear();

            // Must run before PopulateAdjustmentGroups, which groups the contents of this list.
            PopulateSessionAdjustments(_sessionAdjustmentViewModels.Add);

            if (_needsFullRefresh)
            {
                _lastVisitTopics.Clear();
                PopulateLastVisitTopics(_lastVisitTopics.Add);
                OnPropertyChanged(nameof(LastVisitTopics));
                OnPropertyChanged(nameof(AnyUnansweredLastVisitTopics));
                OnPropertyChanged(nameof(IsUnansweredLastVisitTopicsBannerForceHidden));

                // Notification is switched off around the clear-and-refill and back on afterwards,
                // and the related properties are raised explicitly after the rebuild.
                _sessionTopicViewModels.SupressNotification = true;
                _sessionTopicViewModels.Clear();

                PopulateSessionTopics(_sessionTopicViewModels.Add);

                _sessionTopicViewModels.SupressNotification = false;
                OnPropertyChanged(nameof(AnyTopics));
                OnPropertyChanged(nameof(AdditionalNotes));
                OnPropertyChanged(nameof(IsReadOnly));

                // Reset only after topics are rebuilt, so later engine updates take the cheaper
                // path below.
                _needsFullRefresh = false;
            }
            else
            {
                // Without a full rebuild, existing topics keep their objects and expanded state
                // but re-read their linked adjustments from the refreshed list and re-evaluate
                // whether adjustments can be added.
                foreach (SessionTopicViewModel topic in _sessionTopicViewModels)
                {
                    topic.RefreshAssociatedAdjustments();
                    topic.AddAdjustmentsCommand.FireCanExecuteChanged();
                }
            }

            // Groups are always rebuilt, since they are derived from the adjustment list that was
            // just refilled.
            _sessionAdjustmentGroupViewModels.SupressNotification = true;
            _sessionAdjustmentGroupViewModels.Clear();
            PopulateAdjustmentGroups(_sessionAdjustmentGroupViewModels.Add);
            _sessionAdjustmentGroupViewModels.SupressNotification = false;
            OnPropertyChanged(nameof(AnyAdjustments));
            OnPropertyChanged(nameof(IsAnyAdjustmentSelected));
            OnPropertyChanged(nameof(HasMoreThanOneAdjustment));
            OnPropertyChanged(nameof(AllAdjustmentsSelected));

            RefreshUtilityButtonAvailability();
        }

        /// <summary>
        /// The Populate helpers take an add delegate so the same code can fill either a plain List
        /// or an ObservableCollectionEx.
        /// </summary>
        private void PopulateSessionAdjustments(Action<SessionAdjustmentViewModel> addItem)
        {
            foreach (SessionAdjustmentModel sessionAdjustment in _sessionNotes.Adjustments)
            {
                addItem(new SessionAdjustmentViewModel(sessionAdjustment, _selectionManager));
            }
        }

        private void PopulateAdjustmentGroups(Action<SessionAdjustmentGroupViewModel> addItem)
        {
            // One group per distinct Feature, in the order each feature first appears in the
            // adjustment list; for example adjustments with features A, B, A yield two groups, A
            // holding two items and B one.
            foreach (IGrouping<SessionNotesFeature, SessionAdjustmentViewModel> group in _sessionAdjustmentViewModels.GroupBy(a => a.Feature))
            {
                addItem(new SessionAdjustmentGroupViewModel(group, _selectionManager));
            }
        }

        private void PopulateSessionTopics(Action<SessionTopicViewModel> addItem)
        {
            foreach (SessionTopicModel sessionTopic in _sessionNotes.Topics)
            {
                // A topic whose PriorId matches no last-visit topic is given null as its prior
                // topic.
                addItem(new SessionTopicViewModel(sessionTopic, _removeTopicCommand, _sessionAdjustmentViewModels, _sessionTopicViewModels, _selectionManager, _lastVisitTopics.FirstOrDefault(x => x.Topic.Id == sessionTopic.PriorId)));
            }
        }

        private void PopulateLastVisitTopics(Action<LastVisitTopicViewModel> addItem)
        {
            foreach (SessionTopicModel lastVisitTopic in _sessionNotes.PriorTopics)
            {
                addItem(new LastVisitTopicViewModel(lastVisitTopic, _answerLastVisitTopicCommand));
            }
        }

        public IEnumerable<LastVisitTopicViewModel> LastVisitTopics => _lastVisitTopics;

        public bool AnyUnansweredLastVisitTopics => _lastVisitTopics.Any(x => x.IsUnanswered);
        /// <summary>
        /// All returns true for an empty sequence, so with no last-visit topics the banner counts
        /// as force-hidden.
        /// </summary>
        public bool IsUnansweredLastVisitTopicsBannerForceHidden => _lastVisitTopics.All(x => x.IsForceHidden);

        public IEnumerable<SessionAdjustmentGroupViewModel> AdjustmentGroups => _sessionAdjustmentGroupViewModels;

        public bool AnyAdjustments => _sessionAdjustmentViewModels.Count != 0;

        public bool IsAnyAdjustmentSelected => _sessionAdjustmentViewModels.Any(x => x.IsSelected);

        private bool HasMoreThanOneAdjustment => _sessionAdjustmentViewModels.Count > 1;

        /// <summary>
        /// Like All, this is true when there are no adjustments; the legacy buttons also check
        /// HasMoreThanOneAdjustment, so an empty list enables neither.
        /// </summary>
        private bool AllAdjustmentsSelected => _sessionAdjustmentViewModels.All(x => x.IsSelected);

        public ButtonViewModel OldSelectAllAdjustmentsButtonViewModel
        {
            // Each button view model is created on first read and cached in its backing field, so
            // RefreshUtilityButtonAvailability and the view work on the same instance.
            get => _oldSelectAllAdjustmentsButtonViewModel ?? (_oldSelectAllAdjustmentsButtonViewModel = new ButtonViewModel(
                new DelegateCommand((_) =>
                {
                    _selectionManager.SelectAllAdjustments();
                    // After selecting everything, every group is expanded so the selected items
                    // are visible.
                    _sessionAdjustmentGroupViewModels.ForEach(x => x.IsExpanded = true);
                })
            )
            {
                // The legacy buttons show a text caption, while the newer ones below carry the
                // same text only as a tooltip.
                Caption = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_SELECT_ALL)
            });
        }

        public ButtonViewModel OldDeselectAllAdjustmentsButtonViewModel
        {
            get => _oldDeselectAllAdjustmentsButtonViewModel ?? (_oldDeselectAllAdjustmentsButtonViewModel = new ButtonViewModel(
                new DelegateCommand((_) => _selectionManager.DeselectAllAdjustments()))
            {
                Caption = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_DESELECT_ALL)
            });
        }

        public ButtonViewModel SelectAllAdjustmentsButtonViewModel
        {
            get => _selectAllAdjustmentsButtonViewModel ?? (_selectAllAdjustmentsButtonViewModel = new ButtonViewModel(
                new DelegateCommand((_) =>
                {
                    _selectionManager.SelectAllAdjustments();
                    _sessionAdjustmentGroupViewModels.ForEach(x => x.IsExpanded = true);
                })
            )
            {
                ToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_SELECT_ALL)
            });
        }

        public ButtonViewModel DeselectAllAdjustmentsButtonViewModel
        {
            get => _deselectAllAdjustmentsButtonViewModel ?? (_deselectAllAdjustmentsButtonViewModel = new ButtonViewModel(
                new DelegateCommand((_) => _selectionManager.DeselectAllAdjustments()))
            {
                ToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_DESELECT_ALL)
            });
        }

        public ButtonViewModel CollapseAllAdjustmentGroupsButtonViewModel
        {
            get => _collapseAllAdjustmentGroupsButtonViewModel ?? (_collapseAllAdjustmentGroupsButtonViewModel = new ButtonViewModel(
                new DelegateCommand((_) => _sessionAdjustmentGroupViewModels.ForEach(x => x.IsExpanded = false)))
            {
                ToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_COLLAPSE_ALL)
            });
        }

        public ButtonViewModel ExpandAllAdjustmentGroupsButtonViewModel
        {
            get => _expandAllAdjustmentGroupsButtonViewModel ?? (_expandAllAdjustmentGroupsButtonViewModel = new ButtonViewModel(
                new DelegateCommand((_) => _sessionAdjustmentGroupViewModels.ForEach(x => x.IsExpanded = true)))
            {
                ToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_EXPAND_ALL)
            });
        }

        public IEnumerable<SessionTopicViewModel> Topics => _sessionTopicViewModels;

        public bool AnyTopics => _sessionTopicViewModels.Count != 0;

        private void AddTopic(SessionTopicModel sessionTopic)
        {
            // The previous state is captured so AnyTopics and button availability are refreshed
            // only when the count goes from zero to one.
            bool wasAnyTopics = AnyTopics;
            // The model is updated first, then a view model wrapping the same SessionTopicModel is
            // appended to the end of the visible list.
            _sessionNotes.Add(sessionTopic);

            SessionTopicViewModel topicViewModel = new SessionTopicViewModel(sessionTopic, _removeTopicCommand, _sessionAdjustmentViewModels, _sessionTopicViewModels, _selectionManager, _lastVisitTopics.FirstOrDefault(x => x.Topic.Id == sessionTopic.PriorId));
            _sessionTopicViewModels.Add(topicViewModel);
            // Raised after the add so the new topic can re-evaluate whether adjustments may be
            // added to it.
            topicViewModel.AddAdjustmentsCommand.FireCanExecuteChanged();

            if (wasAnyTopics != AnyTopics)
            {
                OnPropertyChanged(nameof(AnyTopics));
                RefreshUtilityButtonAvailability();
            }
        }

        private void RemoveTopic(SessionTopicViewModel sessionTopicViewModel)
        {
            // Each adjustment is unlinked from the topic before the topic leaves the model, so no
            // adjustment keeps an association with a removed topic.
            SessionTopicModel sessionTopic = _sessionNotes.Topics.FirstOrDefault(x => x.Id == sessionTopicViewModel.Id);
            foreach (SessionAdjustmentModel adjustment in _sessionNotes.Adjustments)
            {
                adjustment.Unassociate(sessionTopic);
            }

            _sessionNotes.Remove(sessionTopic);
            _sessionTopicViewModels.Remove(sessionTopicViewModel);

            // Only the transition to zero topics changes AnyTopics and the collapse and expand
            // buttons, so nothing is raised while other topics remain.
            if (!AnyTopics)
            {
                OnPropertyChanged(nameof(AnyTopics));
                RefreshUtilityButtonAvailability();
            }
        }

        public string EnterTopicTextBoxText
        {
            get => _enterTopicTextBoxText;
            set
            {
                // CanExecuteChanged is raised only when the text moves between blank and
                // non-blank; for example typing "a" into "" raises it, typing "b" after "a" does
                // not. The null-conditional covers the case where SaveTopicCommand has not yet
                // been read and the command does not exist.
                bool wasEmpty = string.IsNullOrWhiteSpace(_enterTopicTextBoxText);
                SetProperty(ref _enterTopicTextBoxText, value);
                bool isEmpty = string.IsNullOrWhiteSpace(_enterTopicTextBoxText);
                if (wasEmpty != isEmpty)
                {
                    _saveTopicCommand?.FireCanExecuteChanged();
                }
            }
        }

        public ICommand SaveTopicCommand => _saveTopicCommand ?? (_saveTopicCommand = new DelegateCommand(
            (_) =>
            {
                // Clearing the text afterwards goes through the property setter, which makes the
                // text blank again and so disables the command until new text is entered.
                AddTopic(new SessionTopicModel(EnterTopicTextBoxText));
                EnterTopicTextBoxText = string.Empty;
            },
            (_) => !string.IsNullOrWhiteSpace(_enterTopicTextBoxText)));

        public ButtonViewModel CollapseAllTopicsButtonViewModel
        {
            get => _collapseAllTopicsButtonViewModel ?? (_collapseAllTopicsButtonViewModel = new ButtonViewModel(new DelegateCommand((_) => _sessionTopicViewModels.ForEach(x => x.IsExpanded = false)))
            {
                ToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_COLLAPSE_ALL)
            });
        }

        public ButtonViewModel ExpandAllTopicsButtonViewModel
        {
            get => _expandAllTopicsButtonViewModel ?? (_expandAllTopicsButtonViewModel = new ButtonViewModel(new DelegateCommand((_) => _sessionTopicViewModels.ForEach(x => x.IsExpanded = true)))
            {
                ToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CAPTION_EXPAND_ALL)
            });
        }

        public string AdditionalNotes
        {
            get => _sessionNotes.Notes;
            set => _sessionNotes.Notes = value;
        }

        public bool IncludeHearingAidInformation
        {
            get => _hiddenUserPrefs.SessionNotesIncludeHearingAidInformation;
            set
            {
                // The preference is written and committed only when the value actually changes,
                // avoiding a commit on every redundant binding update.
                if (value != _hiddenUserPrefs.SessionNotesIncludeHearingAidInformation)
                {
                    _hiddenUserPrefs.SessionNotesIncludeHearingAidInformation = value;
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);

                    OnPropertyChanged(nameof(IncludeHearingAidInformation));
                }
            }
        }

        /// <summary>
        /// Computed on every read from the notes model with true passed through; no change
        /// notification is raised for it here.
        /// </summary>
        public string HearingAidInformationMarkdown => _sessionNotes.GetHearingAidInformation(true);

        public bool IsReadOnly => _sessionNotes.IsReadOnly;

        public bool IsOfficeSystemNoah => OfficeSystem.OfficeSystemRoot.Instance is OfficeSystem.Noah4.Noah4Root;

        public ILassoManager LassoManager => _selectionManager;

        /// <summary>
        /// Requires both writable notes and the UseAdvancedSessionNotesSelection setting being
        /// exactly true.
        /// </summary>
        public bool IsLassoAvailable => !IsReadOnly && AppConfigSettings.GetAppSettingBool("UseAdvancedSessionNotesSelection") == true;

        public void RefreshSelectedAdjustments()
        {
            // Selected items are counted across the group lists and the topic lists together; for
            // example two selected in groups and one in a topic gives three, and that same total
            // is pushed to every adjustment view model in both places.
            int selectedAdjustmentCount = AdjustmentGroups.Sum(x => x.Adjustments.Count(y => y.IsSelected))
                                        + Topics.Sum(x => x.Adjustments.Count(y => y.IsSelected));
            foreach (SessionAdjustmentViewModel adjustmentViewModel in AdjustmentGroups.SelectMany(x => x.Adjustments))
            {
                adjustmentViewModel.RefreshSelectedAdjustmentCount(selectedAdjustmentCount);
            }
            foreach (SessionTopicViewModel topicViewModel in Topics)
            {
                foreach (SessionAdjustmentViewModel adjustmentViewModel in topicViewModel.Adjustments)
                {
                    adjustmentViewModel.RefreshSelectedAdjustmentCount(selectedAdjustmentCount);
                }
            }

            // Any other topics that should be directly associated based on existing (now cancelled) previews should be removed as a drop target
            _sessionTopicViewModels.ForEach(topic =>
            {
                // Each topic re-evaluates its add command and loses its drag-over highlight.
                topic.AddAdjustmentsCommand.FireCanExecuteChanged();
                topic.IsDragOver = false;
            });

            OnPropertyChanged(nameof(IsAnyAdjustmentSelected));

            RefreshUtilityButtonAvailability();
        }

        private void RefreshUtilityButtonAvailability()
        {
            // Only a setting value of true picks the newer button set; otherwise the legacy Select
            // All and Deselect All buttons are used and every newer button is hidden.
            if (AppConfigSettings.GetAppSettingBool("UseAdvancedSessionNotesSelection") == true)
            {
                OldDeselectAllAdjustmentsButtonViewModel.IsAvailable = false;
                OldSelectAllAdjustmentsButtonViewModel.IsAvailable = false;
                // In the newer mode, select and deselect need at least one adjustment and writable
                // notes, while collapse and expand need only something to collapse or expand.
                DeselectAllAdjustmentsButtonViewModel.IsAvailable = AnyAdjustments && !IsReadOnly;
                SelectAllAdjustmentsButtonViewModel.IsAvailable = AnyAdjustments && !IsReadOnly;
                CollapseAllAdjustmentGroupsButtonViewModel.IsAvailable = AnyAdjustments;
                ExpandAllAdjustmentGroupsButtonViewModel.IsAvailable = AnyAdjustments;
                CollapseAllTopicsButtonViewModel.IsAvailable = AnyTopics;
                ExpandAllTopicsButtonViewModel.IsAvailable = AnyTopics;
            }
            else
            {
                // In legacy mode exactly one of the two buttons can show: with three adjustments
                // and one selected, Select All is available; with all three selected, Deselect All
                // is; with a single adjustment, neither.
                OldDeselectAllAdjustmentsButtonViewModel.IsAvailable = HasMoreThanOneAdjustment && AllAdjustmentsSelected && !IsReadOnly;
                OldSelectAllAdjustmentsButtonViewModel.IsAvailable = HasMoreThanOneAdjustment && !AllAdjustmentsSelected && !IsReadOnly;
                DeselectAllAdjustmentsButtonViewModel.IsAvailable = false;
                SelectAllAdjustmentsButtonViewModel.IsAvailable = false;
                CollapseAllAdjustmentGroupsButtonViewModel.IsAvailable = false;
                ExpandAllAdjustmentGroupsButtonViewModel.IsAvailable = false;
                CollapseAllTopicsButtonViewModel.IsAvailable = false;
                ExpandAllTopicsButtonViewModel.IsAvailable = false;
            }
        }
    }
}
