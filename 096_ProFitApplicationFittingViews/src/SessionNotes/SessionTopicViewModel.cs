/*
 * Backs one session-notes topic: it wraps a SessionTopicModel, exposes its description and
 * resolved state, and shows cloned copies of the adjustment view models associated with it.
 * Adjustments are associated or unassociated on their SessionAdjustment objects, and
 * RefreshAssociatedAdjustments then rebuilds the displayed list from the shared all-fits list. The
 * class is both drop target and drag source, so adjustments dragged between topics move through
 * AddAdjustmentsCommand. A shared SessionNotesSelectionManager tracks and clears selection across
 * topics, and edits mark an optional prior-visit topic as Modified.
 */
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF.DragAndDrop;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ProFit.Application.FittingViews.SessionNotes;


public class SessionTopicViewModel : PropertyChangedViewModel, IDropTarget, IDragSource
{
    private readonly SessionTopicModel _sessionTopic;
    /// <summary>
    /// Shared all-fits list; this topic's Adjustments are filtered from it and cloned.
    /// </summary>
    private readonly IReadOnlyList<SessionAdjustmentViewModel> _sessionAdjustmentViewModels;
    /// <summary>
    /// Every topic of the session; searched for selected adjustments when nothing is selected in
    /// the all-fits list.
    /// </summary>
    private readonly IReadOnlyList<SessionTopicViewModel> _sessionTopicViewModels; 
    private readonly SessionNotesSelectionManager _selectionManager;
    /// <summary>
    /// Topic from the last visit this one came from, if any; marked Modified when this topic is
    /// edited or removed.
    /// </summary>
    private readonly LastVisitTopicViewModel? _priorTopic;
    /// <summary>
    /// Only backs the change notification; the IsTopicResolved getter reads the model's State
    /// instead.
    /// </summary>
    private bool _isTopicResolved;
    private bool _isDescriptionEditorVisible;
    private bool _isDragOver;
    private bool _isExpanded = true;

    public SessionTopicViewModel(SessionTopicModel sessionTopic,
                                 ICommand removeTopicCommand,
                                 IReadOnlyList<SessionAdjustmentViewModel> sessionAdjustmentViewModels,
                                 IReadOnlyList<SessionTopicViewModel> sessionTopicViewModels,
                                 SessionNotesSelectionManager selectionManager,
                                 LastVisitTopicViewModel? priorTopic = null)
    {
        _sessionTopic = sessionTopic;
        _sessionAdjustmentViewModels = sessionAdjustmentViewModels;
        _sessionTopicViewModels = sessionTopicViewModels;
        _selectionManager = selectionManager;
        _priorTopic = priorTopic;

        // On removal the prior-visit topic is marked Modified first, then the outer command
        // receives this view model, not the parameter passed in.
        RemoveTopicCommand = new WrappedCommand(removeTopicCommand, _ =>
                                                                    {
                                                                        _priorTopic?.AnswerLastVisitTopicCommand.Execute(SessionTopicState.Modified);
                                                                        removeTopicCommand.Execute(this);
                                                                    });

        // Keeps the bindable CanExecuteAddAdjustmentsCommand in step whenever the command
        // re-evaluates.
        AddAdjustmentsCommand.CanExecuteChanged += (s, e) => OnPropertyChanged(nameof(CanExecuteAddAdjustmentsCommand));

        // Fills Adjustments before first use; until then it is null and AnyAdjustments or
        // SelectedAdjustments would throw.
        RefreshAssociatedAdjustments();
    }


    public SessionTopicModel Topic => _sessionTopic;
    public Guid Id => _sessionTopic.Id;

    public string Description
    {
        get => _sessionTopic.Description;
        set
        {
            if (_sessionTopic.Description == value)
            {
                return;
            }
            
            _sessionTopic.Description = value;
            _sessionTopic.PriorId = Guid.Empty; // Topic is no longer persisted in lastVisit if description changes

            // Any real change, even one back to the earlier text, marks the prior-visit topic
            // Modified.
            _priorTopic?.AnswerLastVisitTopicCommand.Execute(SessionTopicState.Modified);

            OnPropertyChanged("Description");
        }
    }

    public bool IsTopicResolved 
    {
        get => _sessionTopic.State == SessionTopicState.Resolved;
        set
        {
            // Unchecking always writes Unknown, so a topic in some other non-Resolved state is
            // rewritten to Unknown too.
            var state = value ? SessionTopicState.Resolved : SessionTopicState.Unknown;

            if (_sessionTopic.State == state) // No change
            {
                return;
            }

            _sessionTopic.State = state;
            SetProperty(ref _isTopicResolved, value);
        }
    }

    public bool IsDescriptionEditorVisible
    {
        get => _isDescriptionEditorVisible;
        set => SetProperty(ref _isDescriptionEditorVisible, value);
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            SetProperty(ref _isExpanded, value);

            // Collapsing causes any selected adjustments in the topic to become deselected
            if (!_isExpanded)
            {
                // Runs on every set to false, even when the topic was already collapsed.
                _selectionManager.DeselectAdjustments(Adjustments);
            }
        }
    }

    // Raise this whenever SessionTopics/Adjustments change OR whenever an Adjustment is checked/unchecked
    public bool CanExecuteAddAdjustmentsCommand => AddAdjustmentsCommand.CanExecute(null);

    #region Commands

    public ICommand RemoveTopicCommand { get; }

    private DelegateCommand? _addAdjustmentsCommand;
    public DelegateCommand AddAdjustmentsCommand =>
        _addAdjustmentsCommand ??=
            new DelegateCommand(ExecuteAddAdjustments, CanExecuteAddAdjustments);

    private void ExecuteAddAdjustments(object o)
    {
        // The query is lazy; Any and the later loop each re-run the IsSelected filter.
        IEnumerable<SessionAdjustmentViewModel> selectedAdjustmentViewModels = _sessionAdjustmentViewModels.Where(a => a.IsSelected);

        if (!selectedAdjustmentViewModels.Any())
        {
            // If no adjustments are selected in the All Fits expander, get selected adjustment vms that reside
            // in topics that are selected in the "add adjustment to..." section
            // We don't know which Topic guid we'll find first, but we'll never have
            // adjustments from 2 separate topics selected, so we can break out of the foreach as soon as we
            // find any from one topic
            foreach (var topicViewModel in _sessionTopicViewModels)
            {
                var selectedFromTopic = topicViewModel.Adjustments.Where(x => x.IsSelected);
                if (selectedFromTopic.Any())
                {
                    // Unassociating from the source topic first makes this a move rather than a
                    // copy; the query still reads that topic's list as it was before its refresh.
                    topicViewModel.RemoveAssociatedAdjustments(selectedFromTopic);
                    selectedAdjustmentViewModels = selectedFromTopic;
                    break;
                }
            }
        }

        foreach (var adjustment in selectedAdjustmentViewModels)
        {
            adjustment.SessionAdjustment.Associate(_sessionTopic);
        }

        // Rebuilds this topic's clones so the new associations appear.
        RefreshAssociatedAdjustments();

        IsExpanded = true;
        // The selection is cleared so the next add starts with nothing selected.
        _selectionManager.DeselectAllAdjustments();
    }

    private bool CanExecuteAddAdjustments(object o)
    {
        var selectedAllFitsAdjustmentVms = _sessionAdjustmentViewModels.Where(a => a.IsSelected);

        var selectedTopicAdjustmentsInOtherTopicVms =_sessionTopicViewModels.SelectMany(x => x.Adjustments).Where(x => x.IsSelected);
        var totalSelectedAdjustments = selectedAllFitsAdjustmentVms.Concat(selectedTopicAdjustmentsInOtherTopicVms).Distinct();

        // Example: two adjustments selected, one already in this topic: not all are in it, so
        // true; if both were already in it, false.
        return totalSelectedAdjustments.Any() &&
               !totalSelectedAdjustments.All(adjustment => adjustment.Topics.Contains(Id)); // Selected already in topic
    }

    public ICommand RemoveAdjustmentCommand =>
        _removeAdjustmentCommand ??=
            new DelegateCommand(ExecuteRemoveAdjustment);

    private DelegateCommand? _removeAdjustmentCommand = null;
    /// <summary>
    /// Only an adjustment view model parameter does anything; any other value, including null, is
    /// ignored.
    /// </summary>
    private void ExecuteRemoveAdjustment(object o)
    {
        // check most common ... user deleting selectedAdjustments
        if (o is SessionAdjustmentViewModel viewModel)
        {
            // If the clicked item is part of the selection, the whole selection is removed and
            // cleared; otherwise only that item goes and the selection stays.
            var selectedAdjustments = SelectedAdjustments;

            // Right click delete true
            if (selectedAdjustments.Contains(viewModel))
            {
                RemoveAssociatedAdjustments(selectedAdjustments);
                // Removal changes which selected items already belong here, so the add command is
                // re-evaluated.
                AddAdjustmentsCommand.FireCanExecuteChanged();
                _selectionManager.DeselectAllAdjustments();
            }
            // Right click delete false
            else
            {
                var adjustments = new List<SessionAdjustmentViewModel>() { viewModel };
                RemoveAssociatedAdjustments(adjustments);
                AddAdjustmentsCommand.FireCanExecuteChanged();
            }
        }
    }

    private DelegateCommand? _toggleUpdateDescriptionVisibilityCommand;
    public ICommand ToggleUpdateDescriptionVisibilityCommand =>
        _toggleUpdateDescriptionVisibilityCommand ??=
            new DelegateCommand(ExecuteToggleUpdateDescriptionVisibility, CanExecuteToggleUpdateDescriptionVisibility);

    private void ExecuteToggleUpdateDescriptionVisibility(object o)
    {
        IsDescriptionEditorVisible = !IsDescriptionEditorVisible;
        
        if (o is TextBox textBox)
        {
            if (IsDescriptionEditorVisible)
            {
                textBox.Focus();
                // Reopening reloads the box from Description, dropping text left over from an
                // earlier discarded edit.
                textBox.Text = string.Empty;
                textBox.SelectedText = Description;
            }
            else
            {
                // Save the description if it changed
                Description = textBox.Text;
            }
        }
    }

    private bool CanExecuteToggleUpdateDescriptionVisibility(object o)
    {
        // Opening is allowed for any text box; closing needs non-blank text, so Enter on an empty
        // box keeps the editor open. A non-TextBox parameter, such as null, gives false.
        return o is TextBox textBox &&
                (!IsDescriptionEditorVisible || !string.IsNullOrWhiteSpace(textBox.Text));
    }

    #endregion // Commands


    #region View model state

    /// <summary>
    /// Holds clones built by RefreshAssociatedAdjustments; replaced by a new list on each refresh.
    /// </summary>
    public IEnumerable<SessionAdjustmentViewModel> Adjustments { get; private set; }

    /// <summary>
    /// Lazy; each enumeration re-reads IsSelected on the list that was current when the property
    /// was read.
    /// </summary>
    public IEnumerable<SessionAdjustmentViewModel> SelectedAdjustments => Adjustments.Where(x => x.IsSelected);

    public bool AnyAdjustments => Adjustments.Any();

    public void RemoveAssociatedAdjustments(IEnumerable<SessionAdjustmentViewModel> adjustments)
    {
        foreach (var adjustment in adjustments)
        {
            adjustment.SessionAdjustment.Unassociate(_sessionTopic);
        }

        RefreshAssociatedAdjustments();
    }

    public void RefreshAssociatedAdjustments()
    {
        // Grouping by Feature then flattening keeps all-fits order inside each group, with groups
        // in order of first appearance; features A, B, A yield A, A, B.
        var adjustmentsForTopic =
            from a in _sessionAdjustmentViewModels
            where a.Topics.Contains(Id)
            group a by a.Feature
            into g
            from a in g
            select a;

        var adjustments = new List<SessionAdjustmentViewModel>();

        foreach (var a in adjustmentsForTopic)
        {
            // Each refresh makes fresh clones, so the previous clones are no longer part of this
            // topic.
            var clone = a.Clone();

            adjustments.Add(clone);
        }

        Adjustments = adjustments;
        OnPropertyChanged(nameof(Adjustments));

        // These two derive from Adjustments and raise no notification of their own, so they are
        // raised here.
        OnPropertyChanged(nameof(AnyAdjustments));
        OnPropertyChanged(nameof(SelectedAdjustments));
    }

    public bool IsDragOver 
    {
        get => _isDragOver;
        set => SetProperty(ref _isDragOver, value);
    }
    
    #endregion // View model state


    #region Drag and drop

    public DragDropEffects GetDropEffects(object dataObject) => DragDropEffects.Move;

    public void Drop(object dataObject, FrameworkElement sourceItem, FrameworkElement scopeItem)
    {
        // The parameter is ignored by ExecuteAddAdjustments; the moved items come from the current
        // selection, not from dataObject.
        AddAdjustmentsCommand.Execute(this); 

        IsDragOver = false;
        _selectionManager.DeselectAllAdjustments();
    }

    public void OnDragEnter(object dataObject)
    {
        IsDragOver = true;
    }

    public void OnDragLeave(object dataObject)
    {
        IsDragOver = false;
    }

    public bool CompatibleWithDragSource(IDragSource dragSource) => true;

    /// <summary>
    /// Dragging is blocked while the session notes are read-only, as read from the application
    /// controller.
    /// </summary>
    public DragDropEffects GetDragEffects(object dataContext) => AppController.Instance.SessionController.FittingController.Model.SessionNotes.IsReadOnly ? DragDropEffects.None : DragDropEffects.Move;

    /// <summary>
    /// The dragged data is this topic; the items actually moved are the selection set in
    /// OnDragStart.
    /// </summary>
    public object GetData(object dataContext) => this;

    public void OnDragStart(FrameworkElement sourceItem)
    {
        // Selects the item under the pointer with the drag flag so a drop moves it; a DataContext
        // that is not an adjustment view model passes null.
        _selectionManager.SelectAdjustment(sourceItem.DataContext as SessionAdjustmentViewModel, isDrag: true);
    }
    
    public DropAnimation OnDragEnd(IDropTarget dropTarget)
    {
        // Dropping on this same topic, or on one that cannot take the selection, slides back;
        // another topic slides to the target; any other target shrinks.
        var returnValue = dropTarget switch
        {
            SessionTopicViewModel topicViewModel when (topicViewModel == this) ||
                                                      !topicViewModel.AddAdjustmentsCommand.CanExecute(null) => DropAnimation.SlideToStartPoint,
            SessionTopicViewModel => DropAnimation.SlideToDestinationPoint,
            _ => DropAnimation.Shrink
        };

        // Only a slide back clears selection here; a successful drop clears it in Drop.
        if (returnValue == DropAnimation.SlideToStartPoint)
        {
            _selectionManager.DeselectAllAdjustments();
        }

        return returnValue;
    }

    public void OnDragAborted()
    {
        // An aborted drag unassociates the selected adjustments from this topic instead of leaving
        // them in place.
        RemoveAssociatedAdjustments(SelectedAdjustments);
        _selectionManager.DeselectAllAdjustments();
    }

    #endregion
}
