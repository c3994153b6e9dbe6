/*
 * Turns left mouse presses on the present-tone button and presses of the Space key into starting
 * and stopping a tone on the audiometer view model held in DataContext. A press starts the tone
 * asynchronously and the release stops it, so the tone lasts as long as the input is held.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Audiometer
{
    /// <summary>
    /// Interaction logic for AudiometerView.xaml
    /// </summary>
    public partial class AudiometerView : UserControl
    {
        public AudiometerView()
        {
            InitializeComponent();
            Loaded += AudiometerView_Loaded;
        }

        private void AudiometerView_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus inside the control lets the Preview key handlers below receive Space
            // presses without a click first.
            Button_Presentation.Focus();
        }

        /// <summary>
        /// A null DataContext awaits a completed task, so the handler then does nothing.
        /// </summary>
        private async void PresentToneButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                await (((AudiometerViewModel)DataContext)?.StartPresentToneAsync() ?? Task.CompletedTask);
        }

        private void PresentToneButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                ((AudiometerViewModel)DataContext)?.StopPresentTone();
        }

        private async void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Marking Space handled in the preview phase keeps the focused button from also
                // treating the key as a click.
                e.Handled = true;

                var viewModel = (AudiometerViewModel)DataContext;
                // The tone starts only when the view model allows it; a null view model counts as
                // not allowed.
                if (viewModel?.CanPresentTone ?? false)
                {
                    await viewModel?.StartPresentToneAsync();
                }
            }
        }

        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Release stops the tone even when CanPresentTone blocked the start.
                e.Handled = true;
                
                var viewModel = (AudiometerViewModel)DataContext;
                viewModel?.StopPresentTone();
            }
        }
    }
}
