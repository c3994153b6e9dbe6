/*
 * Drives the real-time test screen. On Show it starts real-time data through the controller's
 * presentation mediator. When the shared media player is neither playing, paused nor on screen,
 * Show also takes over the player's selector: it stores the selected category and file and selects
 * the SoundView category with its ISTSCalibration file. Hide restores the stored selection only if
 * it took over and SoundView is still selected. The view model comes from a child composition
 * container, with sound-card validity set once at creation.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;

using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Application.GlobalViews.AudioFiles;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class RealTimeDirector : FittingMainDirector
    {
        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ID_Test);
        }

        public RealTimeDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new RealTimePanel();
            return _mainPanel;
        }

        public override void Show()
        {
            base.Show();

            // Leaves alone an audio session the user started or is viewing; the flag is recomputed
            // on every Show.
            _isControllingAudioFiles = !MediaPlayerManager.Instance.MediaViewModel.MediaPlayer.IsPlayingOrPaused &&
                                        !MediaPlayerManager.Instance.IsMediaPlayerShowing;

            if (_isControllingAudioFiles)
            {
                _audioCategoryBeforeShow = MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedCategory;
                _audioFileBeforeShow = MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile;
                // Category is set before file here, and the restore in Hide sets file before
                // category.
                MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedCategory = SoundViewCategory;
                MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile = CalibrationFile;
            }

            _Controller.RealTimePresentationMediator.StartRealTimeData();
        }

        public override void Hide()
        {
            base.Hide();

            // If the user picked another category while this screen was shown, that choice is kept
            // and nothing is restored.
            if (_isControllingAudioFiles && MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedCategory == SoundViewCategory)
            {
                MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedAudioFile = _audioFileBeforeShow;
                MediaPlayerManager.Instance.MediaViewModel.MediaSelector.SelectedCategory = _audioCategoryBeforeShow;
            }
        }

        public override void Dispose()
        {
            if (_mainPanel != null)
            {
                if (_mainPanel.DataContext is IDisposable)
                {
                    (_mainPanel.DataContext as IDisposable).Dispose();
                }

                _mainPanel.DataContext = null;
                _mainPanel = null;
            }

            // Null when CreateViewModel never ran.
            _container?.Dispose();
            
            base.Dispose();
        }

        private RealTimePanelViewModel CurrentViewModel
        {
            get { return base.CurrentViewModel as RealTimePanelViewModel; }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            RealTimePanelViewModel viewModel = _container.GetExportedValue<RealTimePanelViewModel>();
            // Checked once when the view model is created; this director does not update it later.
            viewModel.IsSoundCardValid = MediaPlayerManager.IsSoundCardValid;

            return viewModel;
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            // Requires CreateLowerContent to have run first.
            _mainPanel.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }

        /// <summary>
        /// Both properties search the selector's lists on each access; SoundViewCategory is null
        /// when no category has ID SoundView, and CalibrationFile needs it to be non-null.
        /// </summary>
        private static Category SoundViewCategory => MediaPlayerManager.Instance.MediaViewModel.MediaSelector.CategoryList.FirstOrDefault(f => f.ID == "SoundView");
        
        private static AudioFile CalibrationFile => SoundViewCategory.AudioFiles.FirstOrDefault(f => f.ID == "ISTSCalibration");

        private RealTimePanel _mainPanel;

        private CompositionContainer _container;

        /// <summary>
        /// True only when the last Show took control of the media selector.
        /// </summary>
        private bool _isControllingAudioFiles;
        private Category _audioCategoryBeforeShow;
        private AudioFile _audioFileBeforeShow;
    }
}
