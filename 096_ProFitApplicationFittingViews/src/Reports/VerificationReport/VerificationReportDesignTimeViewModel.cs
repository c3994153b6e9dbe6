/*
 * Provides fixed sample data for the verification report so its views can render without a live
 * fitting. The main view model builds its device, audiogram, captures and legend parts in the
 * constructor and exposes a constant list of adaptive-feature rows. The device and audiogram
 * classes return literal values from their getters. Nothing here reads instruments or settings,
 * and no value changes after construction.
 */
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public class VerificationReportDesignTimeViewModel : IVerificationReportVM
    {
        #region Constructor

        public VerificationReportDesignTimeViewModel()
        {
            this.DeviceInfo = new VerificationReportDesignTimeDeviceInformationViewModel();
            this.AudiogramInfo = new VerificationReportDesignTimeAudiogramViewModel();
            this.CapturesVM = new VerificationReportDesignTimeCaptures();

            //Legend
            VerificationReportLegendItemsFactory legendFactory = new VerificationReportLegendItemsFactory(new VerificationReportDesignTimeLegend(), true);
            ObservableCollection<VerificationReportLegendItem> legendItems = new ObservableCollection<VerificationReportLegendItem>(legendFactory.GetItems());
            this.LegendItems = legendItems;

            List<AdaptiveFeature> features = new List<AdaptiveFeature>();
            features.Add(new AdaptiveFeature("Feedback Canceler", "Adaptive (Initialized)"));
            features.Add(new AdaptiveFeature("Directionality", "Adaptive (N/A)"));
            features.Add(new AdaptiveFeature("Quiet", "3"));
            features.Add(new AdaptiveFeature("Wind", "3"));
            features.Add(new AdaptiveFeature("Machine Noise", "3"));
            features.Add(new AdaptiveFeature("Speech & Noise", "3"));
            features.Add(new AdaptiveFeature("Music", "3"));
            // The last row has an empty name and an empty value.
            features.Add(new AdaptiveFeature(String.Empty, String.Empty));

            this.AdaptiveFeatures = new ObservableCollection<AdaptiveFeature>(features);
        }

        #endregion Constructor

        #region Properties

        public IVerificationReportDeviceInformationVM DeviceInfo { get; private set; }

        public IVerificationReportAudiogramVM AudiogramInfo { get; private set; }

        /// <summary>
        /// Always null, because no graph model exists in this sample.
        /// </summary>
        public FittingGraphViewModel GraphVM
        {
            get { return null; }
        }

        public IReportCapturesViewModel CapturesVM { get; private set; }

        public ObservableCollection<AdaptiveFeature> AdaptiveFeatures { get; private set; }

        public ObservableCollection<VerificationReportLegendItem> LegendItems { get; private set; }

        public string MemoryEnvironmentString
        {
            get
            {
                return "Memory 1: Normal";
            }
        }

        public string MemorySettingsString
        {
            get
            {
                return "114/18/18";
            }
        }

        /// <summary>
        /// Always true, paired with the sample captures model set in the constructor.
        /// </summary>
        public Boolean HasCaptures
        {
            get
            {
                return true;
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Holds literal device details; each getter returns the same constant on every read.
    /// </summary>
    public class VerificationReportDesignTimeDeviceInformationViewModel : IVerificationReportDeviceInformationVM
    {
        public string Firmware
        {
            get { return "1.2.3.4"; }
        }

        public string FittingFormula
        {
            get { return "e-STAT"; }
        }

        /// <summary>
        /// Each read creates a new frame from a pack URI. The image must be a resource in the named
        /// assembly, or BitmapFrame.Create throws.
        /// </summary>
        public ImageSource InstrumentImage
        {
            get
            {
                return BitmapFrame.Create(new Uri(@"pack://application:,,,/ProFit.App;component/acousticoptions/Images/Koala microRIC312.png"));
            }
        }

        public string Matrix
        {
            get { return "M"; }
        }

        public string MatrixLabel
        {
            get { return "Receiver"; }
        }

        public string Model
        {
            get { return "Muse i2400 micro RIC 312"; }
        }

        public string SerialNumber
        {
            get { return "12345678910"; }
        }

        public FittingSide Side
        {
            // Reports the right side, while the sample audiogram reports Binaural.
            get { return FittingSide.Right; }
        }

        public string SideName
        {
            get { return "Right Ear"; }
        }

        public string AcousticOptions
        {
            get { return "Adult Standard Earhook-Green Filter"; }
        }
    }

    /// <summary>
    /// A sample audiogram whose normal curves are set once in the constructor and whose no-response
    /// curves are always empty.
    /// </summary>
    public class VerificationReportDesignTimeAudiogramViewModel : IVerificationReportAudiogramVM
    {
        public VerificationReportDesignTimeAudiogramViewModel()
        {
            // Six points each, from 500 to 4000 Hz. At every frequency BC is 5 dB above AC and UCL
            // is 15 dB above AC, for example 35, 40 and 50 at 500 Hz.
            this.ACCurve = new SortedList<int, double>() { { 500, 35 }, { 1000, 40 }, { 1500, 45 }, { 2000, 50 }, { 3000, 55 }, { 4000, 60 } };
            this.BCCurve = new SortedList<int, double>() { { 500, 40 }, { 1000, 45 }, { 1500, 50 }, { 2000, 55 }, { 3000, 60 }, { 4000, 65 } };
            this.UCLCurve = new SortedList<int, double>() { { 500, 50 }, { 1000, 55 }, { 1500, 60 }, { 2000, 65 }, { 3000, 70 }, { 4000, 75 } };
        }

        public SortedList<int, double> ACCurve
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a new empty list on each read, so the sample has no no-response points.
        /// </summary>
        public SortedList<int, double> ACCurveNoResponse
        {
            get { return new SortedList<int, double>(); }
        }

        public SortedList<int, double> BCCurve
        {
            get;
            private set;
        }

        public SortedList<int, double> BCCurveNoResponse
        {
            get { return new SortedList<int, double>(); }
        }

        public SortedList<int, double> UCLCurve
        {
            get;
            private set;
        }

        public SortedList<int, double> UCLCurveNoResponse
        {
            get { return new SortedList<int, double>(); }
        }

        public string XAxis
        {
            get { return "Frequency (Hz)"; }
        }

        public string YAxis
        {
            get { return "db (HL)"; }
        }

        public FittingSide Side
        {
            get { return FittingSide.Binaural; }
        }
    }
}
