/*
 * Wraps one session adjustment for display, selection, lasso and drag-and-drop, and exposes the
 * model's fields as read-only properties. Selection changes go through the shared
 * SessionNotesSelectionManager: an IsSelected set from the view notifies it, while the manager's
 * own updates come back through SetSelected. Starting a drag selects the adjustment, and a
 * rejected drop or an aborted drag clears all selection.
 */
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Windows;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF.DragAndDrop;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public class SessionAdjustmentViewModel : PropertyChangedViewModel, IDragSource, ILassoable
    {
        private readonly SessionAdjustmentModel _sessionAdjustment;
        private readonly SessionNotesSelectionManager _selectionManager;

        private int _selectedAdjustmentCount;
        private bool _isSelected;

        public SessionAdjustmentModel SessionAdjustment => _sessionAdjustment;

        public SessionNotesFeature Feature => _sessionAdjustment.Feature;

        public string Description => _sessionAdjustment.Description;

        public int? ProgramIndex => _sessionAdjustment.ProgramIndex;

        public string ProgramName => _sessionAdjustment.ProgramName;

        public bool IsLinked => _sessionAdjustment.IsLinked;

        public Framework.Components.FittingSide Side => _sessionAdjustment.Side;

        public IReadOnlyList<Guid> Topics => _sessionAdjustment.Topics;

        public int SelectedAdjustmentCount
        {
            get { return _selectedAdjustmentCount; }
            set { SetProperty(ref _selectedAdjustmentCount, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The manager is told only when the value actually changes, and is passed false as
                // its second argument; a drag start passes true instead.
                if (SetProperty(ref _isSelected, value))
                {
                    _selectionManager.SelectAdjustment(this, false);
                }
            }
        }

        public SessionAdjustmentViewModel(SessionAdjustmentModel sessionAdjustment, SessionNotesSelectionManager selectionManager)
        {
            _sessionAdjustment = sessionAdjustment;
            _selectionManager = selectionManager;
        }

        /// <summary>
        /// Updates the field and raises the IsSelected change without calling the manager, so the
        /// manager can set selection without re-entering SelectAdjustment.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            SetProperty(ref _isSelected, isSelected, nameof(IsSelected));
        }

        public void RefreshSelectedAdjustmentCount(int selectedAdjustmentCount)
        {
            SelectedAdjustmentCount = selectedAdjustmentCount;
        }

        /// <summary>
        /// The copy shares the model and the manager but starts unselected, with a count of 0.
        /// </summary>
        public SessionAdjustmentViewModel Clone()
        {
            return new SessionAdjustmentViewModel(_sessionAdjustment, _selectionManager);
        }

        public DragDropEffects GetDragEffects(object dataContext)
        {
            // Dragging is disabled while the current session's notes are read-only.
            bool isReadOnly = AppController.Instance.SessionController.FittingController.Model.SessionNotes.IsReadOnly;

            return isReadOnly ? DragDropEffects.None : DragDropEffects.Move;
        }

        public object GetData(object dataContext)
        {
            return this;
        }

        public void OnDragStart(FrameworkElement sourceItem = null)
        {
            _selectionManager.SelectAdjustment(this, true);
        }

        public virtual DropAnimation OnDragEnd(IDropTarget dropTarget)
        {
            // A drop on a topic whose AddAdjustmentsCommand cannot run slides the item back and
            // clears selection; any other target gets no animation and keeps the selection.
            var dropAnimation = dropTarget is SessionTopicViewModel topicViewModel && !topicViewModel.AddAdjustmentsCommand.CanExecute(null) ? DropAnimation.SlideToStartPoint : DropAnimation.None;

            if (dropAnimation == DropAnimation.SlideToStartPoint)
            {
                _selectionManager.DeselectAllAdjustments();
            }

            return dropAnimation;

        }

        public void OnDragAborted()
        {
            _selectionManager.DeselectAllAdjustments();
        }
    }
}
