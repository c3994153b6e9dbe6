/*
 * Exposes the left and right mute state of the fitted instruments for binding, and forwards mute
 * toggles to each side's MuteSideManager. While active it listens to both managers and to the
 * current-side provider and turns their events into property-change notifications. SetActive also
 * raises every mute property once, so bindings pick up state that changed while the view was
 * inactive. A mute button is enabled only for a side that is part of the current side selection,
 * whose manager allows muting and whose instrument is not cloud-sourced. The return command only
 * calls NavigateToDefaultSelection.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class MuteButtonsViewModel : ViewModelBase
    {
        /// <summary>
        /// May be null; then the CurrentSideChanged subscription is skipped in SetActive and
        /// SetInactive.
        /// </summary>
        private ICurrentSideProvider _currentSideProvider = null;
        IFittingViewModelContext _context;
        private ICommand _returnToSelectProductsCommand = null;
        bool _isSelectProductsSession = false;

        public MuteButtonsViewModel(IFittingViewModelContext context) : base(context.IsActiveService)
        {
            _context = context;
            _currentSideProvider = context.CurrentSideProvider;
            // The command is created once here; the setter lets a caller replace it and raises a
            // change notification.
            ReturnToSelectProductsCommand = new DelegateCommand(ExecuteReturnToSelectProductsCommand);
        }

        protected override void SetActive()
        {
            RightMuteSideManager.MuteEnabledChanged += RightMuteSideManager_MuteEnabledChanged;
            RightMuteSideManager.MuteActiveChanged += RightMuteSideManager_MuteActiveChanged;

            LeftMuteSideManager.MuteEnabledChanged += LeftMuteSideManager_MuteEnabledChanged;
            LeftMuteSideManager.MuteActiveChanged += LeftMuteSideManager_MuteActiveChanged;
            if (_currentSideProvider != null)
            {
                _currentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
            }

            // Refreshes values that may have changed while no handlers were attached.
            OnPropertyChanged(nameof(LeftMuteEnabled));
            OnPropertyChanged(nameof(RightMuteEnabled));
            OnPropertyChanged(nameof(LeftMuteActive));
            OnPropertyChanged(nameof(RightMuteActive));

            base.SetActive();
        }

        protected override void SetInactive()
        {
            // Here the base is deactivated before the handlers are removed, which is the reverse
            // of the order used in SetActive.
            base.SetInactive();

            RightMuteSideManager.MuteEnabledChanged -= RightMuteSideManager_MuteEnabledChanged;
            RightMuteSideManager.MuteActiveChanged -= RightMuteSideManager_MuteActiveChanged;

            LeftMuteSideManager.MuteEnabledChanged -= LeftMuteSideManager_MuteEnabledChanged;
            LeftMuteSideManager.MuteActiveChanged -= LeftMuteSideManager_MuteActiveChanged;

            if (_currentSideProvider != null)
            {
                _currentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;
            }
        }

        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            // Only the enabled flags depend on the current side; the active flags and tooltips do
            // not.
            OnPropertyChanged(nameof(LeftMuteEnabled));
            OnPropertyChanged(nameof(RightMuteEnabled));
        }

        public ICommand ReturnToSelectProductsCommand
        {
            get { return _returnToSelectProductsCommand; }
            set
            {
                SetProperty(ref _returnToSelectProductsCommand, value);
            }
        }

        private MuteSideManager LeftMuteSideManager
        {
            get { return _context.LeftInstrument.MuteSideManager; }
        }

        private MuteSideManager RightMuteSideManager
        {
            get { return _context.RightInstrument.MuteSideManager; }
        }

        public bool LeftMuteEnabled
        {
            // Example: current side Right gives false here even if the left manager allows mute; a
            // cloud-sourced left instrument also gives false.
            get { return _currentSideProvider.CurrentSide.IsSideIncluded(FittingSide.Left) && LeftMuteSideManager.MuteEnabled && !IsRemoteFitting(FittingSide.Left); }
        }

        public bool RightMuteEnabled
        {
            get { return _currentSideProvider.CurrentSide.IsSideIncluded(FittingSide.Right) && RightMuteSideManager.MuteEnabled && !IsRemoteFitting(FittingSide.Right); }
        }

        public bool RightMuteActive
        {
            // Reads true whenever the audiometer view is the active view, whatever the manager
            // reports.
            get { return RightMuteSideManager.MuteActive || IsAudiometerViewShown(); }
            // The bound value goes straight to the manager; the getter reflects it once
            // MuteActiveChanged arrives.
            set { RightMuteSideManager.SetMuteState(value, true); }
        }

        public bool LeftMuteActive
        {
            get { return LeftMuteSideManager.MuteActive || IsAudiometerViewShown(); }
            set { LeftMuteSideManager.SetMuteState(value, true); }
        }

        public string LeftMuteTooltip
        {
            get
            {
                // Chosen from LeftMuteActive, so the audiometer view also shows the activated
                // text.
                return LeftMuteActive
                        ? UITranslator.GetString(ProFitStringKeys.Fitting_L_Mute_Activated)
                        : UITranslator.GetString(ProFitStringKeys.Fitting_L_Mute_Disabled);
            }
        }

        public string RightMuteTooltip
        {
            get
            {
                return RightMuteActive
                        ? UITranslator.GetString(ProFitStringKeys.Fitting_R_Mute_Activated)
                        : UITranslator.GetString(ProFitStringKeys.Fitting_R_Mute_Disabled);
            }
        }

        public bool IsSelectProductsSession
        {
            get { return _isSelectProductsSession; }
            set { SetProperty(ref _isSelectProductsSession, value); }
        }

        /// <summary>
        /// Set by the owner; if it is left null, the return command does nothing.
        /// </summary>
        public Action NavigateToDefaultSelection { get; set; }

        private void LeftMuteSideManager_MuteEnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(LeftMuteEnabled));
            // The tooltip is raised along with the enabled flag, so bindings on both refresh
            // together.
            OnPropertyChanged(nameof(LeftMuteTooltip));
        }

        private void RightMuteSideManager_MuteEnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(RightMuteEnabled));
            OnPropertyChanged(nameof(RightMuteTooltip));
        }

        private void LeftMuteSideManager_MuteActiveChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(LeftMuteActive));
            OnPropertyChanged(nameof(LeftMuteTooltip));
        }

        private void RightMuteSideManager_MuteActiveChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(RightMuteActive));
            OnPropertyChanged(nameof(RightMuteTooltip));
        }

        #region Command handlers
        private void ExecuteReturnToSelectProductsCommand(object parameter)
        {
            NavigateToDefaultSelection?.Invoke();
        }
        #endregion

        #region Private helper methods
        bool IsRemoteFitting(FittingSide side)
        {
            // Any side other than Left, including Binaural, is checked against the right
            // instrument.
            if (side == FittingSide.Left)
                return _context.LeftInstrument.Source == FittingInstrumentSource.Cloud;
            else
                return _context.RightInstrument.Source == FittingInstrumentSource.Cloud;
        }

        bool IsAudiometerViewShown()
        {
            // Asks the global application controller, so the answer depends on which view is
            // active, not on this view model.
            return AppController.Instance.ActiveView.IsViewType(FittingViewType.Audiometer);
        }
        #endregion
    }
}
