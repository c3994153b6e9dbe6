/*
 * Code-behind for the hearing loss simulator view. It takes a supplied view model or builds one,
 * and sets it as the DataContext before the XAML loads. It keeps the drawing overlay sized to the
 * graph and renders the graph into a bitmap for reports. Sound icon handlers pass a fixed sound
 * name to the view model, and Stop unchecks all eight icons. Most other handlers only record the
 * user action through TrackData.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;

namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    public partial class HearingLossSimulatorView : UserControl, IDisposable
    {
        /// <summary>
        /// Becomes true only after InitializeComponent returns, so
        /// DrawingToolColor_SelectionChanged can ignore selection changes raised while the XAML is
        /// still loading.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Holds the controller's model, or null when no controller is given.
        /// </summary>
        private ICounselingToolsModel _model;
        private HearingLossSimulatorViewModel _viewmodel;

        /// <summary>
        /// Chains with null controller and view model and isPrintCopy false, so the view builds its
        /// own view model without a controller.
        /// </summary>
        public HearingLossSimulatorView()
            : this((ICounselingToolsController)null, (HearingLossSimulatorViewModel)null, false)
        {
        }

        /// <summary>
        /// A supplied view model is used as is; otherwise one is created from the controller, its
        /// model (null when the controller is null) and isPrintCopy.
        /// </summary>
        public HearingLossSimulatorView(ICounselingToolsController controller, HearingLossSimulatorViewModel viewModel, bool isPrintCopy)
        {
            _model = controller?.AbstractModel;
            ICounselingToolsModel model = null;
            if (controller != null)
            {
                model = controller.AbstractModel;
            }
            if (viewModel != null)
            {
                _viewmodel = viewModel;
            }
            else
            {
                _viewmodel = new HearingLossSimulatorViewModel(controller, model, isPrintCopy);
            }
            // Set before InitializeComponent so bindings in the loaded XAML resolve against the
            // view model immediately.
            DataContext = _viewmodel;
            InitializeComponent();
            _initialized = true;
            // Subscribed after InitializeComponent because hlsGraph is only assigned when the XAML
            // is connected.
            hlsGraph.LayoutUpdated += _rightGraphControl_LayoutUpdated;
        }

        /// <summary>
        /// Runs on every layout pass of the graph and keeps the drawing overlay the same pixel size
        /// as the plot area, pinned to the top, so annotations stay aligned with the graph.
        /// </summary>
        private void _rightGraphControl_LayoutUpdated(object sender, EventArgs e)
        {
            _drawingUserControl.Height = hlsGraph.GraphHeightPix;
            _drawingUserControl.Width = hlsGraph.GraphWidthPix;
            _drawingUserControl.VerticalAlignment = VerticalAlignment.Top;
            _drawingUserControl.UpdateLayout();
        }

        /// <summary>
        /// _viewmodel is already assigned here, since the constructor sets it before
        /// InitializeComponent.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            _viewmodel.HearingLossSimulatorViewInitialized(this);
        }

        /// <summary>
        /// Fits a square graph inside the requested bitmap and centres it. For 400x300 the graph
        /// starts at 398x298; the target ratio 1.33 is above 1, so the width becomes 298. The
        /// differences are -102 and -2, so the graph is arranged at (51, 1). For 300x400 the height
        /// becomes 298 and the graph is placed at (1, 51).
        /// </summary>
        public RenderTargetBitmap RenderBitmapForReport(FittingSide side, int widthInPixels, int heightInPixels)
        {
            // Pending dispatcher work is flushed before the side is switched and the graph is
            // measured.
            ForceRender();
            (DataContext as HearingLossSimulatorViewModel).CurrentSide = side;
            // At 96 DPI one device-independent unit equals one bitmap pixel, so the pixel sizes
            // can be used directly as layout sizes.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(widthInPixels, heightInPixels, 96d, 96d, PixelFormats.Pbgra32);

            double graphWidth = widthInPixels - 2;
            double graphHeight = heightInPixels - 2;
            double graphAspectRatio = 1d;
            double targetAspectRatio = (double)widthInPixels / (double)heightInPixels;
            if (targetAspectRatio < graphAspectRatio)
            {
                graphHeight = graphWidth / graphAspectRatio;
            }
            else if (targetAspectRatio > graphAspectRatio)
            {
                graphWidth = graphHeight * graphAspectRatio;
            }

            graphView.Width = graphWidth;
            graphView.Height = graphHeight;
            double widthDifference = graphWidth - widthInPixels;
            double heightDifference = graphHeight - heightInPixels;
            graphView.Measure(new Size(graphWidth, graphHeight));
            graphView.Arrange(new Rect(-(widthDifference / 2d), -(heightDifference / 2d), graphWidth, graphHeight));
            bitmap.Render(graphView);

            // NaN restores automatic sizing so the on-screen layout is not left at the report
            // size.
            graphView.Width = double.NaN;
            graphView.Height = double.NaN;
            return bitmap;
        }

        /// <summary>
        /// Invoking a no-op at Background priority blocks until the dispatcher has handled queued
        /// work of higher priority, such as pending layout and render passes.
        /// </summary>
        private void ForceRender()
        {
            Dispatcher.Invoke(new ThreadStart(DoNothing), DispatcherPriority.Background);
        }

        /// <summary>
        /// Passes straight through to the view model; RenderBitmapForReport sets the same property
        /// on the DataContext.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return _viewmodel.CurrentSide; }
            set { _viewmodel.CurrentSide = value; }
        }

        public AudiogramPointType CurrentAudiogramPointType
        {
            get { return _viewmodel.CurrentAudiogramPointType; }
        }

        public FittingAudiogramCurveType CurrentFittingAudiogramCurveType
        {
            get { return _viewmodel.CurrentFittingAudiogramCurveType; }
        }

        private void DoNothing()
        {
        }

        /// <summary>
        /// The DataContext is cleared first so bindings stop reading from the view model before it
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            DataContext = null;
            _viewmodel.Dispose();
        }

        private void PatientAudiogram_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Patient Audiogram Clicked");
        }

        private void NormalAudiogram_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Normal Audiogram Clicked");
        }

        private void PresetAudiogram_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Preset Audiogram Clicked");
        }

        private void DisplayCommonSounds_Click(object sender, RoutedEventArgs e)
        {
            // Turning the common sounds display off unchecks every sound icon. Null event args are
            // passed because Stop_Click does not read them.
            if (((ToggleButton)sender).IsChecked == false)
            {
                Stop_Click(this, null);
            }
            TrackData.HLSActionTaken("Display Common Sounds Clicked");
        }

        private void DisplaySpeechSounds_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Display Speech Sounds Clicked");
        }

        private void DisplaySpeechSpectrum_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as the common sounds toggle: hiding the speech spectrum unchecks all sound
            // icons.
            if (((ToggleButton)sender).IsChecked == false)
            {
                Stop_Click(this, null);
            }
            TrackData.HLSActionTaken("Display Speech Spectrum Clicked");
        }

        private void DisplayArticulationIndexIndicator_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Display Articulation Index Clicked");
        }

        private void DisplaySeverityOfLossIndicator_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Display Severity of Loss Clicked");
        }

        private void Mute_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Mute Clicked");
        }

        private void DrawingToolFreehand_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Freehand)");
        }

        private void DrawingToolEllipse_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Ellipse)");
        }

        private void DrawingToolRectangle_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Rectangle)");
        }

        private void DrawingToolLine_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Line)");
        }

        private void DrawingToolArrow_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Arrow)");
        }

        private void DrawingToolColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips logging for selection changes that happen while the component is still
            // initializing.
            if (_initialized)
            {
                TrackData.HLSActionTaken("Drawing Tools Clicked (Color)");
            }
        }

        private void DrawingToolShowHide_Click(object sender, RoutedEventArgs e)
        {
            TrackData.HLSActionTaken("Drawing Tools Clicked (Show/Hide)");
        }

        /// <summary>
        /// Each icon handler sends one fixed sound name on both check and uncheck. What happens for
        /// each state is left to the view model's PlaySound.
        /// </summary>
        private void cellPhoneSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("CellPhone");
        }

        private void childSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("Child");
        }

        private void faucetSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("Water");
        }

        private void lawnmowerSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("Lawnmower");
        }

        private void manSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("AdultMale");
        }

        private void taxiSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("TaxiCab");
        }

        private void treeSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("Tree");
        }

        private void womanSoundIcon_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as HearingLossSimulatorViewModel).PlaySound("AdultFemale");
        }

        /// <summary>
        /// Only sets IsChecked to false on the eight sound icons. It does not call the view model
        /// directly, so any change to playback comes from whatever reacts to the icons being
        /// unchecked.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            cellPhoneSoundIcon.IsChecked = false;
            childSoundIcon.IsChecked = false;
            faucetSoundIcon.IsChecked = false;
            lawnmowerSoundIcon.IsChecked = false;
            manSoundIcon.IsChecked = false;
            taxiSoundIcon.IsChecked = false;
            treeSoundIcon.IsChecked = false;
            womanSoundIcon.IsChecked = false;
        }
    }
}
