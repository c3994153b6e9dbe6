/*
 * Code-behind that pauses playback while the user drags the position slider and then resumes it
 * afterwards. On mouse-down it records whether playback was already paused and pauses if it was
 * not. On mouse-up it plays again only in that case. Both handlers expect a MediaViewModel as
 * DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for MediaPlayerView.xaml
    /// </summary>
    public partial class MediaPlayerView : UserControl
    {
        /// <summary>
        /// Set on slider press and cleared on release; it keeps the release handler from starting
        /// media that the user had paused before dragging.
        /// </summary>
        private bool _wasPaused;

        public MediaPlayerView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs on press, before the slider moves, so the position changes while the media is
        /// paused.
        /// </summary>
        [SuppressMessage("Ixdevia.Code.Rules", "WPFDesignBrushCheck.Common.Rules.WPFDesignBrushCheckRule", Justification = "Legacy code")]
        private void Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast throws if DataContext is not a MediaViewModel.
            var viewModel = (MediaViewModel)this.DataContext;

            // if the media player is playing, pause it.
            _wasPaused = viewModel.MediaPlayer.IsPaused;
            if (!_wasPaused)
            {
                viewModel.MediaPlayer.PauseCommand.Execute(null);
            }
        }

        [SuppressMessage("Ixdevia.Code.Rules", "WPFDesignBrushCheck.Common.Rules.WPFDesignBrushCheckRule", Justification = "Legacy code")]
        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (MediaViewModel)this.DataContext;

            // if the media player was playing, resume it.
            if (!_wasPaused)
            {
                viewModel.MediaPlayer.PlayCommand.Execute(null);
            }
            // Cleared so the next drag starts from a known state.
            _wasPaused = false;
        }
    }
}
