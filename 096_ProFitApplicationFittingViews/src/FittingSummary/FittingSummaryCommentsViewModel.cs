/*
 * Holds the editable fitting comments for a dialog. The text is loaded from the comments storage
 * service at construction. It is written back only when OK runs; Cancel leaves the storage
 * untouched. Both commands end by raising CloseCommandExecuted with an isCanceled flag, so the
 * host can close the dialog. UseGhostText follows Comments so the view can show placeholder text
 * while the box is empty.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingSummary
{
    [Export]
    public class FittingSummaryCommentsViewModel : ViewModelBase
    {
        private ICommand _cancelCommand;
        private ICommand _okCommand;
        private string _comments;
        private readonly IFittingCommentsStorageService _fittingCommentsStorageService;

        [ImportingConstructor]
        public FittingSummaryCommentsViewModel(IFittingCommentsStorageService fittingCommentsStorageService)
        : base(null)
        {
            _fittingCommentsStorageService = fittingCommentsStorageService;
            // This goes through the property setter, so notifications for both Comments and
            // UseGhostText are raised once at start.
            Comments = _fittingCommentsStorageService.FittingComments;
        }

        public ICommand CancelCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancel));
            }
        }
        public ICommand OkCommand
        {
            get
            {
                // Created on first access like CancelCommand.
                return _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOk));
            }
        }

        private void ExecuteOk(object obj)
        {
            if (_fittingCommentsStorageService != null)
            {
                // Storage is updated only on OK. Edits made before Cancel stay in this view model
                // but are not persisted.
                _fittingCommentsStorageService.FittingComments = Comments;
            }
            // OK raises the close event with false, Cancel with true.
            FireCloseCommandExecuted(false);
        }

        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
                RaisePropertyChanged(() => Comments);
                // UseGhostText is computed from Comments and has no field, so it must be announced
                // again whenever Comments changes.
                RaisePropertyChanged(() => UseGhostText);
            }
        }

        public bool UseGhostText
        {
            get
            {
                // True for null or empty text, for example after the box is cleared.
                // Whitespace-only text counts as a comment and hides the ghost text.
                return string.IsNullOrEmpty(Comments);
            }
        }

        private void ExecuteCancel(object obj)
        {
            FireCloseCommandExecuted(true);
        }

        private void FireCloseCommandExecuted(bool isCanceled)
        {
            // With no subscriber nothing is raised, so the dialog is not closed by this view
            // model.
            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(isCanceled));
        }

        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;

    }
}
