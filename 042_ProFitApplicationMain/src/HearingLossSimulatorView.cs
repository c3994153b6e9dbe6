/*
 * Hosts the counseling-tools hearing loss simulator control inside InspireView. Each Show
 * initializes the controller's sounds and builds a fresh control around the view model kept by the
 * previous Hide. Hide saves the three overlay toggles, uninitializes the sounds, removes the
 * control and keeps its DataContext before disposing it. The _isShowing flag turns a repeated Show
 * or Hide into a no-op. A ViewChanged handler marks the saved toggles for reset when the
 * application moves to a view that is not a HearingLossSimulatorView. SyncViewModelsForReporting
 * copies the on-screen display choices into a print view model.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.CounselingTools.HearingLossSimulator;
using ProFit.Application.Main.Directors;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using Threading = System.Threading;

namespace ProFit.Application.Main
{
    internal class HearingLossSimulatorView : AbstractView<CounselingToolsModel, CounselingToolsController, CounselingToolsViewType>, ICounselingToolsView, IDirector, IHearingLossSimulatorView
    {
        public HearingLossSimulatorView(CounselingToolsController controller, CounselingToolsViewType viewType)
            :base(controller, viewType)
        {
            // Subscribed at construction, so view changes are seen even while this view is hidden.
            AppController.Instance.ViewChanged += Instance_ViewChanged;
        }

        public void CreatePrintView()
        {
            // The print instance is built with no view model and is kept apart from the on-screen
            // control.
            _printView = new ProFit.Application.CounselingTools.HearingLossSimulator.HearingLossSimulatorView(Controller, null, true);
        }

        #region View Methods
        public void Show(IView oldView)
        {
            // Without this guard, a second Show before a Hide would add a second control and
            // initialize sounds twice.
            if (_isShowing)
            {
                return;
            }
            Controller.InitializeSounds();
            // A new control is built on every Show; on the first Show the stored view model is
            // still null.
            _hearingLossSimulatorView = new ProFit.Application.CounselingTools.HearingLossSimulator.HearingLossSimulatorView(Controller,
                                                                                                                       _hearingLossSimulatorViewModel, 
                                                                                                                       false);
            // Overlay toggles are restored unless a switch to another view flagged them for reset.
            // On the very first Show the saved fields still hold their default false, so all three
            // overlays start off. The flag is cleared either way, so a reset affects only one
            // Show.
            if (!_overlaysNeedReset)
            {
                RestoreHLSState();
            }
            _overlaysNeedReset = false;
            InspireView.AddContent(_hearingLossSimulatorView);

            _isShowing = true;
        }

        public void Hide(IView newView)
        {
            if (!_isShowing)
            {
                return;
            }
            // State is saved before the control is removed and disposed, because SaveHLSState
            // reads the control's DataContext.
            SaveHLSState();
            Controller.UninitializeSounds();
            InspireView.RemoveContent(_hearingLossSimulatorView);
            if(_hearingLossSimulatorView != null)
            {
                // Keeping the DataContext lets the control built by the next Show carry on with
                // the same view model.
                _hearingLossSimulatorViewModel = (HearingLossSimulatorViewModel)_hearingLossSimulatorView.DataContext;
                _hearingLossSimulatorView.Dispose();
                _hearingLossSimulatorView = null;
            }
            _isShowing = false;
        }

        /// <summary>
        /// Matches only the HearingLossSimulator counseling type, whatever view type was passed to
        /// the constructor.
        /// </summary>
        public override bool IsViewType(object type)
        {
            if (type is CounselingToolsViewType)
            {
                CounselingToolsViewType viewType = (CounselingToolsViewType)type;
                return viewType == CounselingToolsViewType.HearingLossSimulator;
            }
            return false;
        }
        #endregion


        #region Overlay Handling Methods

        private void SaveHLSState()
        {
            // Does nothing when the DataContext is not a HearingLossSimulatorViewModel.
            if (_hearingLossSimulatorView.DataContext is HearingLossSimulatorViewModel viewModel)
            {
                _hlsStateCommonSounds = viewModel.DisplayCommonSounds;
                _hlsStatSpeechSpectrum = viewModel.DisplaySpeechSpectrum;
                _hlsStateSpeechSounds = viewModel.DisplaySpeechSounds;
            }
        }

        private void RestoreHLSState()
        {
            if (_hearingLossSimulatorView.DataContext is HearingLossSimulatorViewModel viewModel)
            {
                viewModel.DisplayCommonSounds = _hlsStateCommonSounds;
                viewModel.DisplaySpeechSpectrum = _hlsStatSpeechSpectrum;
                viewModel.DisplaySpeechSounds = _hlsStateSpeechSounds;
            }
        }

        /// <summary>
        /// Overlay toggles saved by Hide and written back by Show.
        /// </summary>
        private bool _hlsStateCommonSounds, _hlsStatSpeechSpectrum, _hlsStateSpeechSounds;

        /// <summary>
        /// Once set, the flag stays set until the next Show clears it; a change to another
        /// HearingLossSimulatorView leaves it unchanged.
        /// </summary>
        private void Instance_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            if (_overlaysNeedReset)
            {
                return;
            }
            if (e.NewView is HearingLossSimulatorView)
            {
                return;
            }
            _overlaysNeedReset = true;
        }

        private bool _overlaysNeedReset;
        #endregion
        #region Print Support Methods


        public void SyncViewModelsForReporting(HearingLossSimulatorViewModel printViewModel)
        {
            // Uses the live control's view model while showing, otherwise the one kept by the last
            // Hide.
            HearingLossSimulatorViewModel hlsViewModel = _isShowing ? (HearingLossSimulatorViewModel)_hearingLossSimulatorView.DataContext : _hearingLossSimulatorViewModel;

            // Set the print view configuration to match the view.
            printViewModel.DisplayCommonSounds = hlsViewModel.DisplayCommonSounds;
            printViewModel.DisplaySpeechSounds = hlsViewModel.DisplaySpeechSounds;
            printViewModel.DisplaySpeechSpectrum = hlsViewModel.DisplaySpeechSpectrum;

            // Copies the last selected audiogram preset for each single side, converting each Side
            // with ToFittingSide for both the read and the write.
            foreach (Side side in SideHelper.BinauralSingleSideIterator)
            {
                printViewModel.SetLastSelectedAudiogramPresetType(side.ToFittingSide(), hlsViewModel.GetLastSelectedAudiogramPresetType(side.ToFittingSide()));
            }

            printViewModel.CurrentlyDisplayedAudiogramMode = hlsViewModel.CurrentlyDisplayedAudiogramMode;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// True between a completed Show and the next Hide.
        /// </summary>
        private bool _isShowing;
        private ProFit.Application.CounselingTools.HearingLossSimulator.HearingLossSimulatorView _hearingLossSimulatorView;
        private HearingLossSimulatorViewModel _hearingLossSimulatorViewModel;
        private ProFit.Application.CounselingTools.HearingLossSimulator.HearingLossSimulatorView _printView;

        #endregion

    }
}
