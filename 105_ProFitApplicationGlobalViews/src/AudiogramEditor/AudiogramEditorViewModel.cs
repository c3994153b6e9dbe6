/*
 * Holds the editable state of a two-ear audiogram for a WPF editor: six pure-tone curves (air,
 * bone and uncomfortable level for each ear), eighteen nullable speech-test values and free-text
 * notes. Data comes in from a serialized byte array, from a pair of audiogram objects (directly or
 * through a recent-audiogram selection), from a preset CSV file, from the flat-curve command or
 * from an audiometer reading, and goes out through GetAudiogramData or GetNextGenAudiograms.
 * Single-point edits arrive through UpdateCurveValue, which snaps frequency and level to the
 * allowed grid and then adds, changes or removes one point on the curve type currently selected.
 * The edit paths set CanSaveNewAudiogram, whose setter re-checks the OK action, and then raise
 * property-change notifications by hand so bound views redraw. Ribbon commands print, clear, copy
 * between ears and read an audiometer, and an overlay pair (ShowOverlay and CloseOverlay) shows
 * progress and result messages over the editor.
 */
namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.Reports.Header;
    using ProFit.Application.GlobalViews.AudiogramEditor.Accordion;
    using ProFit.Application.Main.Directors.Wpf;
    using ProFit.Framework.Components;
    using ProFit.OfficeSystem;
    using ProFit.OfficeSystem.Interface;
    using ProFit.OfficeSystem.Standalone;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Printing;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Markup;
    using Zenrovio.AudiogramModule.Data;
    using Zenrovio.Shared.Controls.WPF;
    using System.Drawing.Printing;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using ProFit.Controls.General.WPF;
    using ProFit.Controls.CustomMessageCore;
    using Microsoft.Win32;
    using ProFit.DataTracking;
    using ProFit.Framework.Configuration;
    using ProFitStringEnums;
    using Condition = Zenrovio.AudiogramModule.Data.Condition;

    /// <summary>
    /// This viewmodel creates an audiogram editor.
    /// </summary>
    public class AudiogramEditorViewModel : AudiogramViewModelBase
    {
        /// <summary>
        /// Masked and no-response modes are copied into the flags of every point that
        /// UpdateCurvePoint writes or changes; masked mode is switched off automatically when the
        /// uncomfortable-level curve is selected.
        /// </summary>
        private bool _isMaskedMode;
        private bool _isNoResponseMode;
        /// <summary>
        /// Chooses which of the three curves per ear UpdateCurveValue edits and which curve the
        /// copy command copies; the other two curve types are left alone by those paths.
        /// </summary>
        private PureToneAudiogramType _currentCurveType;
        /// <summary>
        /// Speech-test values, null when not entered; the Get* speech helpers fill them from
        /// session data, GetAudiogramData writes back only the non-null ones, and the binaural MCL,
        /// UCL and word-recognition pairs map to the first and second intensity of one binaural
        /// measurement.
        /// </summary>
        private int? _speechMclLeft;
        private int? _speechMclRight;
        private int? _speechMclBinauralRight;
        private int? _speechMclBinauralLeft;
        private int? _speechUclLeft;
        private int? _speechUclRight;
        private int? _speechUclBinauralRight;
        private int? _speechUclBinauralLeft;
        private int? _speechSrtLeft;
        private int? _speechSrtRight;
        private int? _speechSrtBinaural;
        private int? _speechWrPercentLeft;
        private int? _speechWrPercentRight;
        private int? _speechWrPercentBinaural;
        private int? _speechWrPresentationLevelLeft;
        private int? _speechWrPresentationLevelRight;
        private int? _speechWrPresentationLevelBinauralRight;
        private int? _speechWrPresentationLevelBinauralLeft;
        /// <summary>
        /// Filled once by CheckPrinterAvailability in the constructor and combined with the
        /// office-system report support flag to enable the print command.
        /// </summary>
        private bool _isPrintingAvailable;
        private bool _isAudiometerAvailable;
        /// <summary>
        /// Client details handed to the constructor and exposed unchanged for binding; they take
        /// part in no calculation here.
        /// </summary>
        private string _clientName;
        private string _clientBirthdate;
        private string _audiogramDate;
        /// <summary>
        /// Backing value for DisplaySidebar, set from the constructor argument, which defaults to
        /// false.
        /// </summary>
        private bool _displaySidebar;
        /// <summary>
        /// Backing value for SelectedRecentAudiogram; assigning a non-null audiogram through the
        /// property loads it into both ears' curves.
        /// </summary>
        private AudiogramData _selectedRecentAudiogram;
        /// <summary>
        /// Starts as an empty collection so bindings never see null; it is filled or replaced from
        /// outside through the property.
        /// </summary>
        private ObservableCollection<AudiogramData> _recentAudiogramsDisplay;
        private ImageSource _reportHeaderImage;
        /// <summary>
        /// Dirty flag behind CanSaveNewAudiogram; CanPerformOkAction returns it, so OK stays
        /// disabled until some edit, load or reading sets it.
        /// </summary>
        private bool _canSaveNewAudiogram;

        /// <summary>
        /// The constructor of audiogram editor view model.
        /// </summary>
        /// <param name="clientName">Client name.</param>
        /// <param name="clientBirthdate">Client birthdate.</param>
        /// <param name="audiogramDate">Current audiogram date.</param>
        /// <param name="displaySidebar">Flag to display the sidebar.</param>
        public AudiogramEditorViewModel(string clientName = null, string clientBirthdate = null, string audiogramDate = null, bool displaySidebar = false)
        {
            // The report header is built with today's date and a translated title, independent of
            // the audiogramDate argument stored further down.
            this.ReportViewModel = new ReportHeaderViewModel(new AudiogramReportHeaderDataProvider(DateTime.Today)) { Title = UITranslator.GetString(ProFitStringKeys.IDS_TINNITUS_WIZARD_REPORT_HEADER_TITLE) };

            // The six curves and the format are created first, because later steps and the
            // data-bound properties such as HasLeftAudiogramData dereference the curve objects
            // without null checks.
            this.InitDefaultCurveLists();
            // Printer availability is checked once here and not re-checked while the editor is
            // open, so a printer added later does not enable printing for this instance.
            this.CheckPrinterAvailability();

            // The Audiogram Editor will always start editing air converted thresholds.
            this.CurrentCurveType = PureToneAudiogramType.AirConverted;

            // Initialize all of the ICommands associated with the ribbon.
            this.FlatAudiogramCommand = new AudiogramDelegateCommand(this.ExecuteFlatAudiogramCommand, this.CanExecuteFlatAudiogramCommand);
            // Each command pairs an execute method with a can-execute method defined below; only
            // the print command's can-execute result can be false.
            this.PresetAudiogramCommand = new AudiogramDelegateCommand(this.ExecutePresetAudiogramCommand, this.CanExecutePresetAudiogramCommand);
            this.ClearAudiogramCommand = new AudiogramDelegateCommand(this.ExecuteClearCommand, this.CanExecuteClearCommand);
            this.CopyAudiogramCommand = new AudiogramDelegateCommand(this.ExecuteCopyAudiogramCommand, this.CanExecuteCopyAudiogramCommand);
            this.PrintCommand = new AudiogramDelegateCommand(this.ExecutePrintCommand, this.CanExecutePrintCommand);
            this.ReadAudiometerCommand = new AudiogramDelegateCommand(this.ExecuteReadAudiometerCommand, this.CanExecuteReadAudiometerCommand);

            // Initialize client information.
            this._clientName = clientName;
            this._clientBirthdate = clientBirthdate;
            this._audiogramDate = audiogramDate;
            this._displaySidebar = displaySidebar;

            // This is used to display previously measured audiograms on the view.
            this._recentAudiogramsDisplay = new ObservableCollection<AudiogramData>();

            // The audiogram that is selected from the view.
            this._selectedRecentAudiogram = null;

            // Three accordion sections are registered in this order: numeric entry, speech testing
            // and notes, each bound back to this view model.
            this.AccordionViewModel = new AccordionViewModel();
            this.AccordionViewModel.AddItem(new AudiogramEditorAccordionSectionViewModel(this, UITranslator.GetString(ProFitStringKeys.IDS_AUDIOGRAM_NUMERIC_ENTRY_NAME), AudiogramEditorViewType.Numeric, true, "NumericView"));
            this.AccordionViewModel.AddItem(new AudiogramEditorAccordionSectionViewModel(this, UITranslator.GetString(ProFitStringKeys.IDS_TRACKER_SPEECH_TESTING), AudiogramEditorViewType.Speech, true, "SpeechTesting"));
            this.AccordionViewModel.AddItem(new AudiogramEditorAccordionSectionViewModel(this, UITranslator.GetString(ProFitStringKeys.IDS_AUDIOGRAM_DETAILS_NOTES_TITLE), AudiogramEditorViewType.Notes, true, "Notes"));

            // Selecting the first section makes the numeric entry view the one shown when the
            // editor opens.
            this.AccordionViewModel.Items.First().Select();
        }

        /// <summary>
        /// Resets the format to Format200, the only format SetAudiogramData accepts, and creates
        /// six empty curves, each tagged with its ear and curve type so later conversions know what
        /// they hold.
        /// </summary>
        private void InitDefaultCurveLists()
        {
            // Initialize the file format.
            this.Format = OfficeSystemAudiogramFormat.Format200;

            // Initialize the audiogram curves.
            this.LeftAcCurve = new AudiogramCurve() { Side = Side.Left, CurveType = PureToneAudiogramType.AirConverted };
            this.LeftBcCurve = new AudiogramCurve() { Side = Side.Left, CurveType = PureToneAudiogramType.BoneConverted };
            this.LeftUclCurve = new AudiogramCurve() { Side = Side.Left, CurveType = PureToneAudiogramType.UncomfortableLevel };
            this.RightAcCurve = new AudiogramCurve() { Side = Side.Right, CurveType = PureToneAudiogramType.AirConverted };
            this.RightBcCurve = new AudiogramCurve() { Side = Side.Right, CurveType = PureToneAudiogramType.BoneConverted };
            this.RightUclCurve = new AudiogramCurve() { Side = Side.Right, CurveType = PureToneAudiogramType.UncomfortableLevel };
        }

        /// <summary>
        /// Printing is considered available when at least one installed printer is reported; the
        /// check touches the system print settings directly.
        /// </summary>
        private void CheckPrinterAvailability()
        {
            try
            {
                // Any exception while enumerating installed printers is swallowed and treated as
                // no printer, so a failing print system only disables the print command instead of
                // breaking the editor.
                var printers = PrinterSettings.InstalledPrinters;

                // If there are more than zero printers then printing is available.
                this.IsPrintingAvailable = printers.Count > 0;
            }
            catch (Exception)
            {
                this.IsPrintingAvailable = false;
            }
        }

        /// <summary>
        /// A collection of previously taken audiograms to be used by the UI.
        /// </summary>
        public ObservableCollection<AudiogramData> RecentAudiogramsDisplay
        {
            get
            {
                return this._recentAudiogramsDisplay;
            }

            set
            {
                // Replacing the whole collection raises a notification here; adding or removing
                // items inside it notifies the view through ObservableCollection itself.
                this._recentAudiogramsDisplay = value;
                this.OnPropertyChanged("RecentAudiogramsDisplay");
            }
        }

        /// <summary>
        /// Updates the audiogram editor with data given from a recently read audiogram.
        /// </summary>
        /// <param name="audiograms">
        /// The pair containing the left and right sides of the audiogram.
        /// </param>
        public void UpdateCurveWithRecentAudiogram(Pair<IAudiogram> audiograms)
        {
            // Both ears are cleared first so the recent audiogram replaces the current points
            // instead of being appended to them; clearing also enables saving when something was
            // there.
            this.ExecuteClearCommand(Side.Left);
            this.ExecuteClearCommand(Side.Right);
            // SetNextGenAudiogramData only appends points, which is why the clear above must come
            // before it.
            this.SetNextGenAudiogramData(audiograms);
            // Loading a recent audiogram always counts as a change, even onto an empty editor, so
            // the user can save it as a new audiogram.
            this.CanSaveNewAudiogram = true;

            // Refresh both the left and right sides.
            this.RefreshCurves();
        }

        /// <summary>
        /// Sets the audiogram data for the left and right channels.
        /// </summary>
        /// <param name="audiogramData">The stream containing the data.</param>
        /// <param name="format">Format of the audiogram.</param>
        public void SetAudiogramData(byte[] audiogramData, OfficeSystemAudiogramFormat format)
        {
            // The format is stored even when the data is null; in that case nothing else changes,
            // no exception is thrown and the curves keep their current points.
            this.Format = format;
            SessionData sessionData = null;
            if (audiogramData != null)
            {
                // Only Format200 is decoded; any other format throws InvalidOperationException,
                // but only when there are bytes to decode.
                switch (this.Format)
                {
                    case OfficeSystemAudiogramFormat.Format200:
                        sessionData = new DataConverter200().SetAudiogramData(audiogramData);
                        break;

                    default:
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Audiogram format {0} not supported.", format));
                }
            }

            // A null session, which happens only for null input here, skips all curve and speech
            // loading as well as the save-flag reset and handler wiring below.
            if (sessionData != null)
            {
                // Air conduction
                var pointsLeftAC = sessionData.GetPointsForToneCurve(PureToneAudiogramType.AirConverted, Side.Left);
                // Each curve keeps its object identity but receives a new collection of copied
                // points, each with this class's change handler attached so later edits enable
                // saving.
                this.LeftAcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(pointsLeftAC);

                var pointsRightAC = sessionData.GetPointsForToneCurve(PureToneAudiogramType.AirConverted, Side.Right);
                this.RightAcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(pointsRightAC);

                // Bone conduction
                var pointsLeftBC = sessionData.GetPointsForToneCurve(PureToneAudiogramType.BoneConverted, Side.Left);
                this.LeftBcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(pointsLeftBC);

                var pointsRightBC = sessionData.GetPointsForToneCurve(PureToneAudiogramType.BoneConverted, Side.Right);
                this.RightBcCurve.ObservableCurvePoints = this.CopyAudiogramPoints(pointsRightBC);

                // Uncomfortable levels
                var pointsLeftUCL = sessionData.GetPointsForToneCurve(PureToneAudiogramType.UncomfortableLevel, Side.Left);
                this.LeftUclCurve.ObservableCurvePoints = this.CopyAudiogramPoints(pointsLeftUCL);

                var pointsRightUCL = sessionData.GetPointsForToneCurve(PureToneAudiogramType.UncomfortableLevel, Side.Right);
                this.RightUclCurve.ObservableCurvePoints = this.CopyAudiogramPoints(pointsRightUCL);

                // The curve properties are auto-properties that raise nothing on their own, so
                // every curve and derived flag is announced explicitly after the collections were
                // swapped.
                this.OnPropertyChanged("LeftAcCurve");
                this.OnPropertyChanged("RightAcCurve");
                this.OnPropertyChanged("LeftBcCurve");
                this.OnPropertyChanged("RightBcCurve");
                this.OnPropertyChanged("LeftUclCurve");
                this.OnPropertyChanged("RightUclCurve");
                this.OnPropertyChanged("HasRightAudiogramData");
                this.OnPropertyChanged("HasLeftAudiogramData");
                this.OnPropertyChanged("LeftAndRightAudiogramDiffer");

                // Speech values go through their property setters, each of which sets
                // CanSaveNewAudiogram to true when the value actually changes.
                this.GetSpeechAudiogramValues(sessionData);

                // Reset after the speech values are loaded so that loading itself does not count
                // as an unsaved edit; moving this above GetSpeechAudiogramValues would leave
                // saving enabled after every load that contains speech data.
                this.CanSaveNewAudiogram = false;

                // Monitor the curves for changes that would enable the save button.
                this.LeftAcCurve.PropertyChanged += (a, b) => { this.CanSaveNewAudiogram = true; };
                // These handlers are added every time data is loaded and stay on these curve
                // objects; a curve object swapped out later (for example by the preset command) no
                // longer triggers them.
                this.LeftBcCurve.PropertyChanged += (a, b) => { this.CanSaveNewAudiogram = true; };
                this.LeftUclCurve.PropertyChanged += (a, b) => { this.CanSaveNewAudiogram = true; };
                this.RightAcCurve.PropertyChanged += (a, b) => { this.CanSaveNewAudiogram = true; };
                this.RightBcCurve.PropertyChanged += (a, b) => { this.CanSaveNewAudiogram = true; };
                this.RightUclCurve.PropertyChanged += (a, b) => { this.CanSaveNewAudiogram = true; };
            }
        }

        /// <summary>
        /// Applies the flat audiogram value to left and right sides
        /// </summary>
        /// <param name="value">value of flat audiogram</param>
        public void ApplyFlatCurve(int value)
        {
            // Both ears are cleared first, so bone and uncomfortable-level curves end up empty and
            // only the air-conduction curves carry the flat values.
            this.ExecuteClearCommand(Side.Right);
            this.ExecuteClearCommand(Side.Left);
            // The flat curve uses just these four frequencies; for example a value of 40 gives
            // eight points, 40 dB at 500, 1000, 2000 and 4000 Hz on each ear.
            int[] frequencies = { 500, 1000, 2000, 4000 };

            // The level is snapped to the 5 dB grid and clamped to -10..130, so 42 becomes 40, 43
            // becomes 45 and 150 becomes 130.
            value = AdjustToValidLevel(value);

            foreach (var frequency in frequencies)
            {
                var pbPointRight = new AudiogramPoint() { Frequency = frequency, Level = value };
                // Each ear gets its own point object with the change handler, so editing one ear's
                // point later does not move the other ear's.
                pbPointRight.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                this.RightAcCurve.ObservableCurvePoints.Add(pbPointRight);

                var pbPointLeft = new AudiogramPoint() { Frequency = frequency, Level = value };
                pbPointLeft.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                this.LeftAcCurve.ObservableCurvePoints.Add(pbPointLeft);
            }

            // The points were added straight to the collections, so one full refresh redraws both
            // ears and updates the data and difference flags.
            this.RefreshCurves();
            this.CanSaveNewAudiogram = true;
        }

        /// <summary>
        /// Reads the four speech measurement types in a fixed order; each helper only writes the
        /// fields it finds, so values missing from the data keep whatever the editor held before.
        /// </summary>
        private void GetSpeechAudiogramValues(Zenrovio.AudiogramModule.Data.SessionData data)
        {
            this.GetMcl(data);

            this.GetUcl(data);

            this.GetSrt(data);

            this.GetWrPercent(data);
        }

        /// <summary>
        /// Fills word-recognition scores and presentation levels per side from the session's
        /// word-recognition measurements.
        /// </summary>
        private void GetWrPercent(
            Zenrovio.AudiogramModule.Data.SessionData data)
        {
            bool isLeftSet = false;
            bool isRightSet = false;
            bool isBinauralSet = false;

            var wordRecognitionList = data.GetSpeechAudiometryAudiograms(SpeechAudiogramType.WordRecognition);

            // A null list leaves all word-recognition fields untouched.
            if (wordRecognitionList != null)
            {
                foreach (SpeechAudiometryAudiogram speech in wordRecognitionList)
                {
                    // The side comes from the first signal output of the measurement's condition;
                    // entries whose output is neither Left, Right nor Binaural are skipped.
                    var side = speech.MeasCond.SignalOutput1;
                    var point = speech.GetPoint();

                    // Only the first entry for each side is used; the flags make any later entry
                    // with the same side be ignored, so with two left entries the earlier one
                    // wins.
                    if (side == SignalOutput.Left && !isLeftSet)
                    {
                        isLeftSet = true;
                        this.SpeechWrPercentLeft = point.ScorePct;
                        this.SpeechWrPresentationLevelLeft = point.Intensity1;
                    }
                    else if (side == SignalOutput.Right && !isRightSet)
                    {
                        isRightSet = true;
                        this.SpeechWrPercentRight = point.ScorePct;
                        this.SpeechWrPresentationLevelRight = point.Intensity1;
                    }
                    else if (side == SignalOutput.Binaural && !isBinauralSet)
                    {
                        isBinauralSet = true;
                        this.SpeechWrPercentBinaural = point.ScorePct;
                        // For a binaural entry the second intensity is the binaural-right level
                        // and the first is the binaural-left level, the same pairing
                        // GetSpeechWordRecognitionAudiogram writes back.
                        this.SpeechWrPresentationLevelBinauralRight = point.Intensity2;
                        this.SpeechWrPresentationLevelBinauralLeft = point.Intensity1;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the speech reception thresholds per side from the session's SRT measurements,
        /// keeping the first entry found for each side.
        /// </summary>
        private void GetSrt(
            Zenrovio.AudiogramModule.Data.SessionData data)
        {
            bool isLeftSet = false;
            bool isRightSet = false;
            bool isBinauralSet = false;

            var srtList = data.GetSpeechAudiometryAudiograms(SpeechAudiogramType.SpeechReceptionThreshold);
            // A null list leaves the three SRT fields as they were.
            if (srtList != null)
            {
                foreach (SpeechAudiometryAudiogram speech in srtList)
                {
                    var side = speech.MeasCond.SignalOutput1;
                    var point = speech.GetPoint();

                    if (side == SignalOutput.Left && !isLeftSet)
                    {
                        isLeftSet = true;
                        this.SpeechSrtLeft = point.Intensity1;
                    }
                    else if (side == SignalOutput.Right && !isRightSet)
                    {
                        isRightSet = true;
                        this.SpeechSrtRight = point.Intensity1;
                    }
                    else if (side == SignalOutput.Binaural && !isBinauralSet)
                    {
                        // Binaural SRT is a single value rather than a left/right pair.
                        isBinauralSet = true;
                        this.SpeechSrtBinaural = point.Intensity1;

                        // The first intensity is preferred; the second is used only when the first
                        // gave no value, so an entry carrying just the second intensity still
                        // fills the binaural SRT.
                        if (this.SpeechSrtBinaural == null)
                        {
                            this.SpeechSrtBinaural = point.Intensity2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the speech uncomfortable levels per side from the session's UnconvertedUCL
        /// measurements, keeping the first entry for each side.
        /// </summary>
        private void GetUcl(
            Zenrovio.AudiogramModule.Data.SessionData data)
        {
            bool isLeftSet = false;
            bool isRightSet = false;
            bool isBinauralSet = false;

            var uclList = data.GetSpeechAudiometryAudiograms(SpeechAudiogramType.UnconvertedUCL);
            // A null list leaves the UCL fields as they were.
            if (uclList != null)
            {
                foreach (SpeechAudiometryAudiogram speech in uclList)
                {
                    var side = speech.MeasCond.SignalOutput1;
                    var point = speech.GetPoint();

                    if (side == SignalOutput.Left && !isLeftSet)
                    {
                        isLeftSet = true;
                        this.SpeechUclLeft = point.Intensity1;
                    }
                    else if (side == SignalOutput.Right && !isRightSet)
                    {
                        isRightSet = true;
                        this.SpeechUclRight = point.Intensity1;
                    }
                    else if (side == SignalOutput.Binaural && !isBinauralSet)
                    {
                        isBinauralSet = true;
                        // Binaural UCL splits into two fields: second intensity to binaural-right,
                        // first to binaural-left.
                        this.SpeechUclBinauralRight = point.Intensity2;
                        this.SpeechUclBinauralLeft = point.Intensity1;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the most comfortable levels per side from the session's MCL measurements, keeping
        /// the first entry for each side.
        /// </summary>
        private void GetMcl(
            Zenrovio.AudiogramModule.Data.SessionData data)
        {
            bool isLeftSet = false;
            bool isRightSet = false;
            bool isBinauralSet = false;

            var mclList = data.GetSpeechAudiometryAudiograms(SpeechAudiogramType.MostComfortableLevel);

            // A null list leaves the MCL fields as they were.
            if (mclList != null)
            {
                foreach (SpeechAudiometryAudiogram speech in mclList)
                {
                    var side = speech.MeasCond.SignalOutput1;
                    var point = speech.GetPoint();

                    if (side == SignalOutput.Left && !isLeftSet)
                    {
                        isLeftSet = true;
                        this.SpeechMclLeft = point.Intensity1;
                    }
                    else if (side == SignalOutput.Right && !isRightSet)
                    {
                        isRightSet = true;
                        this.SpeechMclRight = point.Intensity1;
                    }
                    else if (side == SignalOutput.Binaural && !isBinauralSet)
                    {
                        isBinauralSet = true;
                        // Binaural MCL is split like UCL: second intensity to binaural-right,
                        // first intensity to binaural-left.
                        this.SpeechMclBinauralRight = point.Intensity2;
                        this.SpeechMclBinauralLeft = point.Intensity1;
                    }
                }
            }
        }

        /// <summary>
        /// This function returns the audiogram curve data as a byte array which contains bytes for both ears.
        /// </summary>
        /// <returns>The audiogram curve data as a byte array.</returns>
        public byte[] GetAudiogramData()
        {
            // Builds a new session from the current editor state, independent of what was loaded,
            // so anything cleared in the editor is absent from the result.
            SessionData sessionData = new SessionData();

            // Each curve is converted to a pure-tone audiogram; the null checks below skip curves
            // for which no audiogram is returned, so only present curves reach the session.
            PureToneAudiogram airConductedAudiogramLeft = this.LeftAcCurve.GetPureToneAudiogram();
            PureToneAudiogram airConductedAudiogramRight = this.RightAcCurve.GetPureToneAudiogram();
            PureToneAudiogram boneConductedAudiogramLeft = this.LeftBcCurve.GetPureToneAudiogram();
            PureToneAudiogram boneConductedAudiogramRight = this.RightBcCurve.GetPureToneAudiogram();
            PureToneAudiogram uclAudiogramLeft = this.LeftUclCurve.GetPureToneAudiogram();
            PureToneAudiogram uclAudiogramRight = this.RightUclCurve.GetPureToneAudiogram();

            if (airConductedAudiogramLeft != null)
            {
                sessionData.AddPureToneAudiogram(airConductedAudiogramLeft);
            }

            if (airConductedAudiogramRight != null)
            {
                sessionData.AddPureToneAudiogram(airConductedAudiogramRight);
            }

            if (boneConductedAudiogramLeft != null)
            {
                sessionData.AddPureToneAudiogram(boneConductedAudiogramLeft);
            }

            if (boneConductedAudiogramRight != null)
            {
                sessionData.AddPureToneAudiogram(boneConductedAudiogramRight);
            }

            if (uclAudiogramLeft != null)
            {
                sessionData.AddPureToneAudiogram(uclAudiogramLeft);
            }

            if (uclAudiogramRight != null)
            {
                sessionData.AddPureToneAudiogram(uclAudiogramRight);
            }

            // --------------- Speech MCL ---------------
            if (this.SpeechMclLeft.HasValue)
            {
                // Each speech value is written as its own single-point speech audiogram, built by
                // GetSpeechAudiogram with a fixed measuring condition.
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.MostComfortableLevel,
                        Side.Left,
                        this.SpeechMclLeft.Value));
            }

            if (this.SpeechMclRight.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.MostComfortableLevel,
                        Side.Right,
                        this.SpeechMclRight.Value));
            }

            // Binaural MCL is written only when its left value is set; the right value is optional
            // and goes in as the second intensity, which GetSpeechAudiogram stores only when it is
            // not null.
            if (this.SpeechMclBinauralLeft.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.MostComfortableLevel,
                        Side.Binaural,
                        this.SpeechMclBinauralLeft.Value,
                        this.SpeechMclBinauralRight));
            }

            // --------------- Speech UCL ---------------
            if (this.SpeechUclLeft.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.UnconvertedUCL,
                        Side.Left,
                        this.SpeechUclLeft.Value));
            }

            if (this.SpeechUclRight.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.UnconvertedUCL,
                        Side.Right,
                        this.SpeechUclRight.Value));
            }

            // Binaural UCL follows the same rule as MCL: a right value without a left value is not
            // written.
            if (this.SpeechUclBinauralLeft.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.UnconvertedUCL,
                        Side.Binaural,
                        this.SpeechUclBinauralLeft.Value,
                        this.SpeechUclBinauralRight));
            }

            // --------------- Speech Reception Threshold ---------------
            if (this.SpeechSrtLeft.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.SpeechReceptionThreshold,
                        Side.Left,
                        this.SpeechSrtLeft.Value));
            }

            if (this.SpeechSrtRight.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.SpeechReceptionThreshold,
                        Side.Right,
                        this.SpeechSrtRight.Value));
            }

            // Binaural SRT passes no second intensity, so GetSpeechAudiogram's default of 0 is
            // stored as the second intensity of this point.
            if (this.SpeechSrtBinaural.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechAudiogram(
                        SpeechAudiogramType.SpeechReceptionThreshold,
                        Side.Binaural,
                        this.SpeechSrtBinaural.Value));
            }

            // --------------- Word Recognition ---------------
            if (this.SpeechWrPercentLeft.HasValue && this.SpeechWrPresentationLevelLeft.HasValue)
            {
                // Word recognition is written only when both the score and the presentation level
                // for that side are set; a score without a level, or the reverse, is dropped.
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechWordRecognitionAudiogram(
                        Side.Left,
                        this.SpeechWrPresentationLevelLeft.Value,
                        this.SpeechWrPercentLeft.Value));
            }

            if (this.SpeechWrPercentRight.HasValue && this.SpeechWrPresentationLevelRight.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechWordRecognitionAudiogram(
                        Side.Right,
                        this.SpeechWrPresentationLevelRight.Value,
                        this.SpeechWrPercentRight.Value));
            }

            // Binaural word recognition needs the score and the binaural-left level; the
            // binaural-right level is optional and becomes the second intensity.
            if (this.SpeechWrPercentBinaural.HasValue && this.SpeechWrPresentationLevelBinauralLeft.HasValue)
            {
                sessionData.AddSpeechAudiometryAudiogram(
                    this.GetSpeechWordRecognitionAudiogram(
                        Side.Binaural,
                        this.SpeechWrPresentationLevelBinauralLeft.Value,
                        this.SpeechWrPercentBinaural.Value,
                        this.SpeechWrPresentationLevelBinauralRight));
            }

            // Serialization always uses the Format200 converter, whatever the Format property
            // holds, matching the only format SetAudiogramData can read.
            DataConverter200 converter = new DataConverter200();
            return converter.GetAudiogramData(sessionData);
        }

        /// <summary>
        /// Sets the data for this view from curve data found in an IAudiogram.
        /// </summary>
        /// <param name="audiograms">
        /// The pair of IAudiogram objects that are associated with a trained curve.
        /// </param>
        public void SetNextGenAudiogramData(Pair<IAudiogram> audiograms)
        {
            // Points are appended to the existing curves without clearing them first; a null
            // spectrum adds nothing, but a null Left or Right audiogram in the pair throws when
            // its thresholds are read.
            this.AddCurrGenCurvePoints(this.LeftAcCurve, audiograms.Left.AirConductionThresholds);
            this.AddCurrGenCurvePoints(this.LeftBcCurve, audiograms.Left.BoneConductionThresholds);
            this.AddCurrGenCurvePoints(this.LeftUclCurve, audiograms.Left.UncomfortableLevel);
            this.AddCurrGenCurvePoints(this.RightAcCurve, audiograms.Right.AirConductionThresholds);
            this.AddCurrGenCurvePoints(this.RightBcCurve, audiograms.Right.BoneConductionThresholds);
            this.AddCurrGenCurvePoints(this.RightUclCurve, audiograms.Right.UncomfortableLevel);
        }

        /// <summary>
        /// Gets the audiograms currently represented by this view.
        /// </summary>
        /// <returns>
        /// A pair containing the audiograms for the trained curve.
        /// </returns>
        public Pair<IAudiogram> GetNextGenAudiograms()
        {
            // Each ear becomes a new audiogram object; a curve without points becomes a null
            // spectrum, which AddCurrGenCurvePoints skips on the way back in.
            Audiogram right = new Audiogram()
            {
                AirConductionThresholds = this.GetNextGenCurve(this.RightAcCurve),
                BoneConductionThresholds = this.GetNextGenCurve(this.RightBcCurve),
                UncomfortableLevel = this.GetNextGenCurve(this.RightUclCurve)
            };

            // The pair is built with the left ear first and the right ear second, the same order
            // SetNextGenAudiogramData reads back.
            return new Pair<IAudiogram>(
                new Audiogram()
                {
                    AirConductionThresholds = this.GetNextGenCurve(this.LeftAcCurve),
                    BoneConductionThresholds = this.GetNextGenCurve(this.LeftBcCurve),
                    UncomfortableLevel = this.GetNextGenCurve(this.LeftUclCurve)
                },
                right);
        }

        /// <summary>
        /// Updates the curve value.
        /// </summary>
        /// <param name="side">The side to update.</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public void UpdateCurveValue(Side side, double key, double value)
        {
            // The raw key and value are snapped before use: a key of 2900 becomes 3000 Hz and a
            // value of 47.2 becomes 45 dB.
            int frequency = AdjustToValidFrequency(key);
            int newValue = AdjustToValidLevel(value);

            // Right and Binaural are handled explicitly; every other Side value, including Left,
            // edits the left ear.
            if (side == Side.Right)
            {
                this.UpdateRightSideCurve(frequency, newValue);
            }
            else if (side == Side.Binaural)
            {
                this.UpdateBinauralCurve(frequency, newValue);
            }
            else // left
            {
                this.UpdateLeftSideCurve(frequency, newValue);
            }

            // The pure-tone averages are computed on each read, so raising their notifications is
            // enough to show the new numbers.
            this.UpdatePureToneAverages();
        }

        /// <summary>
        /// Updates the PTAs.
        /// </summary>
        public void UpdatePureToneAverages()
        {
            this.OnPropertyChanged("RightPureToneAverage");
            this.OnPropertyChanged("LeftPureToneAverage");
        }

        /// <summary>
        /// Adds a audiogram point.
        /// </summary>
        /// <param name="curve">The AudiogramCurve to add the point to</param>
        /// <param name="curvePoint">The point to add</param>
        public void AddNewPointToCurve(AudiogramCurve curve, AudiogramPoint curvePoint)
        {
            // Unlike UpdateCurvePoint, no snapping and no check for an existing point at the same
            // frequency is done; the handler is attached before the point is added so its later
            // changes enable saving.
            curvePoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
            curve.ObservableCurvePoints.Add(curvePoint);
            curve.RaiseObservableCurvePointsChanged();
        }

        /// <summary>
        /// Gets or sets the flat audiogram command.
        /// </summary>
        public ICommand FlatAudiogramCommand { get; set; }

        /// <summary>
        /// Executes the flat audiogram command
        /// </summary>
        /// <param name="obj">The object</param>
        private void ExecuteFlatAudiogramCommand(object obj)
        {
            // The command parameter is expected to be a FrameworkElement containing a TextBox,
            // whose text is read as an invariant-culture integer.
            var textBox = WPFUtilities.FindVisualDescendantByType<TextBox>(obj as FrameworkElement);
            try
            {
                // Text such as "35.5" or an empty box throws FormatException, which is caught
                // below so the command silently does nothing.
                int cellValue = Convert.ToInt32(textBox.Text, CultureInfo.InvariantCulture);

                // The value is clamped to -10..120 here and then snapped to 5 dB by
                // ApplyFlatCurve: 200 gives 120, 33 gives 35, -20 gives -10.
                if (cellValue > 120)
                {
                    cellValue = 120;
                }

                if (cellValue < -10)
                {
                    cellValue = -10;
                }

                this.ApplyFlatCurve(cellValue);
            }
            catch (FormatException)
            {
                return;
            }
        }

        /// <summary>
        /// Return Boolean value if ExecuteFlatAudiogramCommand can be executed
        /// </summary>
        /// <returns>Boolean value</returns>
        private bool CanExecuteFlatAudiogramCommand()
        {
            // Always enabled; bad input is handled inside the execute method instead.
            return true;
        }

        /// <summary>
        /// Gets or sets the preset audiogram command.
        /// </summary>
        public ICommand PresetAudiogramCommand { get; set; }

        /// <summary>
        /// Executes the preset audiogram command
        /// </summary>
        /// <param name="obj">The object</param>
        private void ExecutePresetAudiogramCommand(object obj)
        {
            // The preset's name is read from the first TextBox under the command parameter and
            // used as the key into the loaded presets.
            var selectedAudiogram = WPFUtilities.FindVisualDescendantByType<TextBox>(obj as FrameworkElement).Text;
            try
            {
                // Get the preset audiogram .csv file that is located in the installation folder
                string dir = System.AppDomain.CurrentDomain.BaseDirectory;
                // The preset file in the application's base directory is re-read on every
                // execution; a missing file or a malformed row throws before the curves are
                // cleared.
                var acPresetAudiograms = LoadAudiogramCurvesFromFile(Path.Combine(dir, "152Audiograms.csv"));

                // From here on a name that is not in the file throws after both ears have been
                // cleared, leaving them empty when the error box appears.
                this.ExecuteClearCommand(Side.Right);
                this.ExecuteClearCommand(Side.Left);

                // The left ear gets clones of the preset points so that editing one ear later does
                // not move the other.
                var pointsClonedLeft = new ObservableCollection<AudiogramPoint>();

                foreach (var point in acPresetAudiograms[selectedAudiogram].ObservableCurvePoints)
                {
                    var pbPointLeft = point.Clone();
                    pbPointLeft.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                    pointsClonedLeft.Add(pbPointLeft);

                    // Removing before adding leaves exactly one subscription of this handler on
                    // each preset point, because removing a handler that is not attached has no
                    // effect.
                    point.PropertyChanged -= new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                    point.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                }

                // The new left curve carries only its points and the Left side; its other settings
                // are as the curve constructor leaves them.
                var leftAudiogramCurve = new AudiogramCurve { ObservableCurvePoints = pointsClonedLeft, Side = Side.Left };

                // The right ear takes the loaded curve object itself, so both air-conduction curve
                // objects are replaced, not just their points.
                this.RightAcCurve = acPresetAudiograms[selectedAudiogram];
                this.LeftAcCurve = leftAudiogramCurve;

                this.RefreshCurves();
                this.CanSaveNewAudiogram = true;
            }
            catch (Exception)
            {
                // Any failure from reading, parsing or looking up the preset lands here and only
                // shows a message box.
                System.Windows.MessageBox.Show("Cannot load audiogram", "Error");
            }
        }

        /// <summary>
        /// Return Boolean value if ExecutePresetAudiogramCommand can be executed
        /// </summary>
        /// <returns>Boolean value</returns>
        private bool CanExecutePresetAudiogramCommand()
        {
            return true;
        }

        /// <summary>
        /// Gets or sets the clear audiogram command.
        /// </summary>
        public ICommand ClearAudiogramCommand { get; set; }

        /// <summary>
        /// Executes the clear command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteClearCommand(object obj)
        {
            // The parameter must be a boxed Side; Left clears the left ear's three curves and any
            // other value, Binaural included, clears the right ear's.
            if ((Side)obj == Side.Left)
            {
                // Whether the curve had points is passed as the changed flag, so clearing an
                // already empty curve does not enable saving.
                this.CreateNewObservableCurvePoints(this.LeftAcCurve, this.LeftAcCurve.ObservableCurvePoints.Any());
                this.CreateNewObservableCurvePoints(this.LeftBcCurve, this.LeftBcCurve.ObservableCurvePoints.Any());
                this.CreateNewObservableCurvePoints(this.LeftUclCurve, this.LeftUclCurve.ObservableCurvePoints.Any());
                this.OnPropertyChanged("HasLeftAudiogramData");
            }
            else
            {
                this.CreateNewObservableCurvePoints(this.RightAcCurve, this.RightAcCurve.ObservableCurvePoints.Any());
                this.CreateNewObservableCurvePoints(this.RightBcCurve, this.RightBcCurve.ObservableCurvePoints.Any());
                this.CreateNewObservableCurvePoints(this.RightUclCurve, this.RightUclCurve.ObservableCurvePoints.Any());
                this.OnPropertyChanged("HasRightAudiogramData");
            }

            // Either side can change whether the ears match and what the averages show, so both
            // are refreshed after any clear.
            this.OnPropertyChanged("LeftAndRightAudiogramDiffer");
            this.UpdatePureToneAverages();
        }

        /// <summary>
        /// Determines whether [can execute clear command].
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance can clear audiogram.
        /// </returns>
        private bool CanExecuteClearCommand()
        {
            return true;
        }

        /// <summary>
        /// Gets or sets the copy audiogram command.
        /// </summary>
        public ICommand CopyAudiogramCommand { get; set; }

        /// <summary>
        /// Executes the copy command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteCopyAudiogramCommand(object obj)
        {
            // The parameter names the destination ear; only the curve of the current type is
            // copied, from the opposite ear, and the other two curve types stay as they were.
            if ((Side)obj == Side.Left)
            {
                switch (this.CurrentCurveType)
                {
                    case PureToneAudiogramType.AirConverted:
                        // The destination gets a new empty collection, saving is enabled only if
                        // the source has points, and then each source point is cloned; for example
                        // right air with four points over left air with two leaves left with the
                        // four clones.
                        this.CreateNewObservableCurvePoints(this.LeftAcCurve, this.RightAcCurve.ObservableCurvePoints.Any());
                        foreach (var point in this.RightAcCurve.ObservableCurvePoints)
                        {
                            var newPoint = point.Clone();
                            newPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                            this.LeftAcCurve.ObservableCurvePoints.Add(newPoint);
                        }

                        // The curve's own collection notification and the view-model notification
                        // are both raised so bound graphs and tables redraw.
                        this.LeftAcCurve.RaiseObservableCurvePointsChanged();
                        this.OnPropertyChanged("LeftAcCurve");
                        break;

                    case PureToneAudiogramType.BoneConverted:
                        this.CreateNewObservableCurvePoints(this.LeftBcCurve, this.RightBcCurve.ObservableCurvePoints.Any());
                        foreach (var point in this.RightBcCurve.ObservableCurvePoints)
                        {
                            var newPoint = point.Clone();
                            newPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                            this.LeftBcCurve.ObservableCurvePoints.Add(newPoint);
                        }

                        this.LeftBcCurve.RaiseObservableCurvePointsChanged();
                        this.OnPropertyChanged("LeftBcCurve");
                        break;

                    case PureToneAudiogramType.UncomfortableLevel:
                        this.CreateNewObservableCurvePoints(this.LeftUclCurve, this.RightUclCurve.ObservableCurvePoints.Any());
                        foreach (var point in this.RightUclCurve.ObservableCurvePoints)
                        {
                            var newPoint = point.Clone();
                            newPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                            this.LeftUclCurve.ObservableCurvePoints.Add(newPoint);
                        }

                        this.LeftUclCurve.RaiseObservableCurvePointsChanged();
                        this.OnPropertyChanged("LeftUclCurve");
                        break;
                }

                // Copying can add or remove all points on the destination ear, so its has-data
                // flag is re-announced.
                this.OnPropertyChanged("HasLeftAudiogramData");
            }
            else
            {
                switch (this.CurrentCurveType)
                {
                    case PureToneAudiogramType.AirConverted:
                        // Mirror of the left branch: left-ear points of the current type are
                        // cloned onto the right ear.
                        this.CreateNewObservableCurvePoints(this.RightAcCurve, this.LeftAcCurve.ObservableCurvePoints.Any());
                        foreach (var point in this.LeftAcCurve.ObservableCurvePoints)
                        {
                            var newPoint = point.Clone();
                            newPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                            this.RightAcCurve.ObservableCurvePoints.Add(newPoint);
                        }

                        this.RightAcCurve.RaiseObservableCurvePointsChanged();
                        this.OnPropertyChanged("RightAcCurve");
                        break;

                    case PureToneAudiogramType.BoneConverted:
                        this.CreateNewObservableCurvePoints(this.RightBcCurve, this.LeftBcCurve.ObservableCurvePoints.Any());
                        foreach (var point in this.LeftBcCurve.ObservableCurvePoints)
                        {
                            var newPoint = point.Clone();
                            newPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                            this.RightBcCurve.ObservableCurvePoints.Add(newPoint);
                        }

                        this.RightBcCurve.RaiseObservableCurvePointsChanged();
                        this.OnPropertyChanged("RightBcCurve");
                        break;

                    case PureToneAudiogramType.UncomfortableLevel:
                        this.CreateNewObservableCurvePoints(this.RightUclCurve, this.LeftUclCurve.ObservableCurvePoints.Any());
                        foreach (var point in this.LeftUclCurve.ObservableCurvePoints)
                        {
                            var newPoint = point.Clone();
                            newPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                            this.RightUclCurve.ObservableCurvePoints.Add(newPoint);
                        }

                        this.RightUclCurve.RaiseObservableCurvePointsChanged();
                        this.OnPropertyChanged("RightUclCurve");
                        break;
                }

                this.OnPropertyChanged("HasRightAudiogramData");
            }

            // The difference flag and both averages are refreshed after the copy, since the ears
            // may now match.
            this.OnPropertyChanged("LeftAndRightAudiogramDiffer");
            this.UpdatePureToneAverages();
        }

        /// <summary>
        /// Determines whether [can execute copy command].
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance can copy.
        /// </returns>
        private bool CanExecuteCopyAudiogramCommand()
        {
            return true;
        }

        /// <summary>
        /// Gets or sets the print command.
        /// </summary>
        public ICommand PrintCommand { get; set; }

        /// <summary>
        /// Executes the print command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecutePrintCommand(object obj)
        {
            // The print click is tracked before printing; any exception from tracking or printing
            // shows a generic error box instead of propagating.
            try
            {
                TrackData.TrackAudiogramEditorPrintButton();
                this.PrintAudiogram();
            }
            catch (Exception)
            {
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.IDS_PROFIT_WORKFLOW_HEADER),
                    UITranslator.GetString(ProFitStringKeys.IDS_GENERIC_MESSAGEBOX_TITLE_ERROR),
                    Shared.Framework.MVVM.MessageBoxButtons.Ok,
                    CustomMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [should print after close].
        /// </summary>
        /// <value>
        /// <c>true</c> if [should print after close]; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldPrintAfterClose { get; private set; }

        /// <summary>
        /// Calls the close action and tells the close handler to display the print dialog.
        /// </summary>
        private void PrintAudiogram()
        {
            // Set before OK or Cancel runs, because those commands close the editor and the code
            // handling the close decides on the print dialog from this flag.
            this.ShouldPrintAfterClose = true;

            // OK is used when it can execute; otherwise Cancel closes the editor, and its
            // confirmation prompt runs only when CanSaveNewAudiogram is true.
            if (this.OkCommand.CanExecute(null))
            {
                this.OkCommand.Execute(null);
            }
            else
            {
                this.CancelCommand.Execute(null);
            }

            // Records whether the notes held non-blank text at print time.
            TrackData.TrackAudiogramEditorPrintNotes(!string.IsNullOrWhiteSpace(this.Notes));
        }

        /// <summary>
        /// Determines whether [can execute print command]. Enabled if printing is available in this configuration.
        /// </summary>
        /// <returns>
        /// <c>true</c> if printing is available; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecutePrintCommand()
        {
            // Needs both the office-system report support and at least one printer found at
            // construction time.
            return OfficeSystemRoot.Instance.SupportsAudiogramReport && this.IsPrintingAvailable;
        }

        /// <summary>
        /// Gets or sets the read audiometer command.
        /// </summary>
        public ICommand ReadAudiometerCommand { get; set; }

        /// <summary>
        /// Logic for when the read audiometer button is pressed.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteReadAudiometerCommand(object obj)
        {
            // Reading always goes through the progress overlay; there is no other reading path.
            this.DisplayReadAudiometerInProgress();
        }

        /// <summary>
        /// Determines whether [can execute read audiometer command].
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance can execute read audiometer command; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteReadAudiometerCommand()
        {
            return true;
        }

        /// <summary>
        /// Shows a progress overlay and starts reading from an audiometer, wiring the result
        /// callbacks to apply the data and to show success or failure overlays.
        /// </summary>
        private void DisplayReadAudiometerInProgress()
        {
            try
            {
                // A new reader is created per press; the success callback captures it so the
                // results are read from the same reader that performed the read.
                var reader = new InventisAudiometerReader();
                // The callbacks are, in order: on success apply the reading then show the success
                // overlay, on the second callback just close the overlay, on failure show the
                // failure overlay.
                var viewModel = new ReadAudiometerOverlayViewModel(
                    reader,
                    () => { this.ApplyAudiometerReading(reader); this.DisplayedReadAudiometerSuccessMessage(); },
                    this.CloseOverlay,
                    this.DisplayedReadAudiometerFailedMessage);

                var view = new AudiogramOverlayView { DataContext = viewModel };
                // The overlay is shown before the read starts so the progress view is visible
                // while the read runs.
                this.ShowOverlay(view);

                viewModel.ReadAudiometer();
            }
            catch (Exception)
            {
                // An exception while setting up or starting the read replaces any overlay with the
                // failure message.
                this.DisplayedReadAudiometerFailedMessage();
            }
        }

        /// <summary>
        /// Puts a valid reading into the edited audiogram: its pure-tone points replace both ears' curves, its speech
        /// values the speech values.
        /// </summary>
        private void ApplyAudiometerReading(IAudiometerReader reader)
        {
            // Pure-tone and speech data are checked separately, so a reading can update only the
            // curves, only the speech values, both or neither.
            if (reader.IsPureToneDataValid)
            {
                // Both ears are cleared so the reading replaces the current points rather than
                // merging with them.
                this.ExecuteClearCommand(Side.Right);
                this.ExecuteClearCommand(Side.Left);
                // The reader's point objects are added directly, not cloned, in the order left
                // air, bone, UCL and then the same for the right ear; each gets the change
                // handler.
                foreach (var (curve, points) in new[] { (this.LeftAcCurve, reader.LeftAcPoints), (this.LeftBcCurve, reader.LeftBcPoints),
                    (this.LeftUclCurve, reader.LeftUclPoints), (this.RightAcCurve, reader.RightAcPoints), (this.RightBcCurve, reader.RightBcPoints),
                    (this.RightUclCurve, reader.RightUclPoints) })
                {
                    foreach (var point in points)
                    {
                        point.PropertyChanged += this.PbPoint_PropertyChanged;
                        curve.ObservableCurvePoints.Add(point);
                    }
                }

                // Points were added straight to the collections, so a full refresh is needed to
                // redraw and update the flags.
                this.RefreshCurves();
            }

            if (reader.IsSpeechDataValid)
            {
                // Every speech field is overwritten with the reader's value, so values entered in
                // the editor before do not survive a valid speech reading.
                this.SpeechMclLeft = reader.SpeechMclLeft;
                this.SpeechMclRight = reader.SpeechMclRight;
                this.SpeechMclBinauralRight = reader.SpeechMclBinauralRight;
                this.SpeechMclBinauralLeft = reader.SpeechMclBinauralLeft;
                this.SpeechUclLeft = reader.SpeechUclLeft;
                this.SpeechUclRight = reader.SpeechUclRight;
                this.SpeechUclBinauralRight = reader.SpeechUclBinauralRight;
                this.SpeechUclBinauralLeft = reader.SpeechUclBinauralLeft;
                this.SpeechSrtLeft = reader.SpeechSrtLeft;
                this.SpeechSrtRight = reader.SpeechSrtRight;
                this.SpeechSrtBinaural = reader.SpeechSrtBinaural;
                this.SpeechWrPercentLeft = reader.SpeechWrPercentLeft;
                this.SpeechWrPercentRight = reader.SpeechWrPercentRight;
                this.SpeechWrPercentBinaural = reader.SpeechWrPercentBinaural;
                this.SpeechWrPresentationLevelLeft = reader.SpeechWrPresentationLevelLeft;
                this.SpeechWrPresentationLevelRight = reader.SpeechWrPresentationLevelRight;
                this.SpeechWrPresentationLevelBinauralRight = reader.SpeechWrPresentationLevelBinauralRight;
                this.SpeechWrPresentationLevelBinauralLeft = reader.SpeechWrPresentationLevelBinauralLeft;
            }

            // Saving is enabled after any completed reading, even when neither the pure-tone nor
            // the speech part was valid.
            this.CanSaveNewAudiogram = true;
        }

        private void DisplayedReadAudiometerSuccessMessage()
        {
            // Both the OK and the close action of this overlay just remove it.
            var viewModel = new AudiogramOverlayViewModel(this.CloseOverlay, this.CloseOverlay);
            viewModel.SetOkMessage(
                UITranslator.GetString(ProFitStringKeys.IDS_DISPOSAL_TRADEIN_OPERATION_DIALOG_STATUS),
                string.Format(
                    CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringKeys.IDS_SELECTION_AUDIOGRAM_READ_SUCCESS),
                    "Inventis Harp Audiometer"),
                UITranslator.GetString(ProFitStringKeys.IDS_GLOBAL_OK));

            var view = new AudiogramOverlayView { DataContext = viewModel };
            // ShowOverlay replaces the progress overlay with this message, so only one overlay is
            // ever shown.
            this.ShowOverlay(view);
        }

        private void DisplayedReadAudiometerFailedMessage()
        {
            // Same layout as the success overlay but with the error title and the read-failure
            // text.
            var viewModel = new AudiogramOverlayViewModel(this.CloseOverlay, this.CloseOverlay);
            viewModel.SetOkMessage(
                UITranslator.GetString(ProFitStringKeys.IDS_PROFIT_WORKFLOW_ERROR_GENERAL),
                string.Format(
                    CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringKeys.IDS_SELECTION_AUDIOGRAM_READ_FAIL),
                    "Inventis Harp Audiometer"),
                UITranslator.GetString(ProFitStringKeys.IDS_GLOBAL_OK));

            var view = new AudiogramOverlayView { DataContext = viewModel };
            this.ShowOverlay(view);
        }

        /// <summary>
        /// Gets or sets selected audiogram to display.
        /// </summary>
        public AudiogramData SelectedRecentAudiogram
        {
            get
            {
                return this._selectedRecentAudiogram;
            }

            set
            {
                // The value is stored without a property-change notification, so the view is not
                // told about assignments made from code.
                this._selectedRecentAudiogram = value;

                // A null selection only clears the stored value; the curves keep what they show.
                if (this._selectedRecentAudiogram != null)
                {
                    var audiograms =
                        new Pair<PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram>(
                            value.LeftAudiogram,
                            value.RightAudiogram);
                    // A selection replaces both ears' curves and enables saving; speech values and
                    // notes are not touched.
                    this.UpdateCurveWithRecentAudiogram(audiograms);
                }
            }
        }

        /// <summary>
        /// Gets or sets the audiogram notes.
        /// </summary>
        public string Notes
        {
            get
            {
                // Notes are held by the shared AudiogramManager instance, not by this view model,
                // so they are the same value anyone reading that instance sees.
                return AudiogramManager.Instance.Notes;
            }

            set
            {
                AudiogramManager.Instance.Notes = value;
                // Every assignment enables saving, even one with unchanged text, and no change
                // notification for Notes is raised here.
                this.CanSaveNewAudiogram = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sidebar should display.
        /// </summary>
        public bool DisplaySidebar
        {
            get
            {
                return this._displaySidebar;
            }

            set
            {
                // SetProperty raises the notification only when the value changes.
                this.SetProperty(ref this._displaySidebar, value);
            }
        }

        /// <summary>
        /// Gets the view model for the report header.
        /// </summary>
        public ReportHeaderViewModel ReportViewModel { get; private set; }

        /// <summary>
        /// The audiogram data format version identifier.
        /// </summary>
        public OfficeSystemAudiogramFormat Format { get; set; }

        /// <summary>
        /// A collection of possible curve types.
        /// </summary>
        public List<PureToneAudiogramType> CurveTypeSelection
        {
            // The three curve types offered for selection, in the order air, bone, uncomfortable
            // level; the list is shared by all instances.
            get { return _curveTypeSelection; }
        }

        /// <summary>
        /// The currently selected curve type.
        /// </summary>
        public PureToneAudiogramType CurrentCurveType
        {
            get
            {
                return this._currentCurveType;
            }

            set
            {
                // SetProperty returns true only on a real change, so the masked-mode check runs
                // only when the selection moves.
                if (this.SetProperty(ref this._currentCurveType, value))
                {
                    // Switch the mode automatically if the new selection doesn't support the current mode.
                    if (this._currentCurveType == PureToneAudiogramType.UncomfortableLevel)
                    {
                        // Uncomfortable-level edits are always written unmasked; switching back to
                        // another curve type does not turn masked mode on again.
                        this.IsMaskedMode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Indication whether the user is changing thresholds or masking thresholds.
        /// </summary>
        public bool IsMaskedMode
        {
            get
            {
                return this._isMaskedMode;
            }

            set
            {
                // Read by the three side-update methods and passed into every point they write.
                this.SetProperty(ref this._isMaskedMode, value);
            }
        }

        /// <summary>
        /// Indication whether the subject could not respond to any of the stimuli.
        /// </summary>
        public bool IsNoResponseMode
        {
            get
            {
                return this._isNoResponseMode;
            }

            set
            {
                // Points written while this is on carry the no-response flag, which makes
                // CalculatePureToneAverage skip them.
                this.SetProperty(ref this._isNoResponseMode, value);
            }
        }

        /// <summary>
        /// MCL Speech Field "Left".
        /// </summary>
        public int? SpeechMclLeft
        {
            get
            {
                return this._speechMclLeft;
            }

            set
            {
                // Saving is enabled only when the value actually changes; assigning the same value
                // leaves the flag as it is. The other speech setters follow the same rule.
                if (this.SetProperty(ref this._speechMclLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// MCL Speech Field "Right".
        /// </summary>
        public int? SpeechMclRight
        {
            get
            {
                return this._speechMclRight;
            }

            set
            {
                if (this.SetProperty(ref this._speechMclRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// MCL Speech Field "Binaural - Right"
        /// </summary>
        public int? SpeechMclBinauralRight
        {
            get
            {
                return this._speechMclBinauralRight;
            }

            set
            {
                // This value reaches GetAudiogramData's output only together with
                // SpeechMclBinauralLeft; on its own it is not written.
                if (this.SetProperty(ref this._speechMclBinauralRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// MCL Speech Field "Binaural - Left"
        /// </summary>
        public int? SpeechMclBinauralLeft
        {
            get
            {
                return this._speechMclBinauralLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechMclBinauralLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// UCL Speech Field "Left"
        /// </summary>
        public int? SpeechUclLeft
        {
            get
            {
                return this._speechUclLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechUclLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// UCL Speech Field "Right"
        /// </summary>
        public int? SpeechUclRight
        {
            get
            {
                return this._speechUclRight;
            }

            set
            {
                if (this.SetProperty(ref this._speechUclRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// UCL Speech Field "Binaural-Right"
        /// </summary>
        public int? SpeechUclBinauralRight
        {
            get
            {
                return this._speechUclBinauralRight;
            }

            set
            {
                // Like the MCL pair, binaural-right UCL is written only when binaural-left UCL
                // also has a value.
                if (this.SetProperty(ref this._speechUclBinauralRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// UCL Speech Field "Binaural-Left"
        /// </summary>
        public int? SpeechUclBinauralLeft
        {
            get
            {
                return this._speechUclBinauralLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechUclBinauralLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// SRT Speech Field "Left"
        /// </summary>
        public int? SpeechSrtLeft
        {
            get
            {
                return this._speechSrtLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechSrtLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// SRT Speech Field "Right"
        /// </summary>
        public int? SpeechSrtRight
        {
            get
            {
                return this._speechSrtRight;
            }

            set
            {
                if (this.SetProperty(ref this._speechSrtRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// SRT Speech Field "binaural"
        /// </summary>
        public int? SpeechSrtBinaural
        {
            get
            {
                return this._speechSrtBinaural;
            }

            set
            {
                // A single binaural value; on loading, GetSrt fills it from the first intensity,
                // or from the second when the first gave none.
                if (this.SetProperty(ref this._speechSrtBinaural, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Left" %
        /// </summary>
        public int? SpeechWrPercentLeft
        {
            get
            {
                return this._speechWrPercentLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechWrPercentLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Right" %
        /// </summary>
        public int? SpeechWrPercentRight
        {
            get
            {
                return this._speechWrPercentRight;
            }

            set
            {
                if (this.SetProperty(ref this._speechWrPercentRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Binaural" %
        /// </summary>
        public int? SpeechWrPercentBinaural
        {
            get
            {
                return this._speechWrPercentBinaural;
            }

            set
            {
                if (this.SetProperty(ref this._speechWrPercentBinaural, value))
                {
                    // Binaural word recognition is written only when this score and the
                    // binaural-left presentation level are both set.
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Left" Presentation Level
        /// </summary>
        public int? SpeechWrPresentationLevelLeft
        {
            get
            {
                return this._speechWrPresentationLevelLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechWrPresentationLevelLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Right" Presentation Level
        /// </summary>
        public int? SpeechWrPresentationLevelRight
        {
            get
            {
                return this._speechWrPresentationLevelRight;
            }

            set
            {
                if (this.SetProperty(ref this._speechWrPresentationLevelRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Binaural-Right" Presentation Level
        /// </summary>
        public int? SpeechWrPresentationLevelBinauralRight
        {
            get
            {
                return this._speechWrPresentationLevelBinauralRight;
            }

            set
            {
                // Optional second intensity of the binaural word-recognition point; it is not
                // written without a binaural score and left level.
                if (this.SetProperty(ref this._speechWrPresentationLevelBinauralRight, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Word recognition Speech Field "Binaural-Left" Presentation Level
        /// </summary>
        public int? SpeechWrPresentationLevelBinauralLeft
        {
            get
            {
                return this._speechWrPresentationLevelBinauralLeft;
            }

            set
            {
                if (this.SetProperty(ref this._speechWrPresentationLevelBinauralLeft, value))
                {
                    this.CanSaveNewAudiogram = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is printing available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is printing available]; otherwise, <c>false</c>.
        /// </value>
        public bool IsPrintingAvailable
        {
            get
            {
                return this._isPrintingAvailable;
            }

            set
            {
                // Set only by CheckPrinterAvailability within this class.
                this.SetProperty(ref this._isPrintingAvailable, value);
            }
        }

        /// <summary>
        /// Gets or sets the report header image.
        /// </summary>
        public ImageSource ReportHeaderImage
        {
            get
            {
                return this._reportHeaderImage;
            }

            set
            {
                this.SetProperty(ref this._reportHeaderImage, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is audiometer available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is audiometer available]; otherwise, <c>false</c>.
        /// </value>
        public bool IsAudiometerAvailable
        {
            get
            {
                return this._isAudiometerAvailable;
            }

            set
            {
                this.SetProperty(ref this._isAudiometerAvailable, value);
            }
        }

        /// <summary>
        /// Gets or sets the client name.
        /// </summary>
        /// <value>
        /// The client name.
        /// </value>
        public string ClientName
        {
            get
            {
                return this._clientName;
            }

            set
            {
                this.SetProperty(ref this._clientName, value);
            }
        }

        /// <summary>
        /// Gets or sets the client birthdate.
        /// </summary>
        /// <value>
        /// The client birthdate.
        /// </value>
        public string ClientBirthdate
        {
            get
            {
                return this._clientBirthdate;
            }

            set
            {
                this.SetProperty(ref this._clientBirthdate, value);
            }
        }

        /// <summary>
        /// Gets or sets the audiogram date.
        /// </summary>
        /// <value>
        /// The audiogram date.
        /// </value>
        public string AudiogramDate
        {
            get
            {
                return this._audiogramDate;
            }

            set
            {
                this.SetProperty(ref this._audiogramDate, value);
            }
        }

        /// <summary>    
        /// Gets or sets LeftAcCurve.    
        /// </summary>
        public AudiogramCurve LeftAcCurve { get; set; }

        /// <summary>    
        /// Gets or sets RightAcCurve.    
        /// </summary>
        public AudiogramCurve RightAcCurve { get; set; }

        /// <summary>    
        /// Gets or sets LeftBcCurve.    
        /// </summary>
        public AudiogramCurve LeftBcCurve { get; set; }

        /// <summary>    
        /// Gets or sets RightBcCurve.    
        /// </summary>
        public AudiogramCurve RightBcCurve { get; set; }

        /// <summary>    
        /// Gets or sets LeftUclCurve.    
        /// </summary>
        public AudiogramCurve LeftUclCurve { get; set; }

        /// <summary>    
        /// Gets or sets RightUclCurve.    
        /// </summary>
        public AudiogramCurve RightUclCurve { get; set; }

        /// <summary>    
        /// Gets or sets a value indicating whether [can save new audiogram]; OK re-checks on each set.    
        /// </summary>
        public bool CanSaveNewAudiogram { get => _canSaveNewAudiogram; set { _canSaveNewAudiogram = value; this.RecheckOkAction(); } }

        /// <summary>    
        /// Gets a value indicating whether [has left audiogram data].    
        /// </summary>
        /// <value>    
        /// <c>true</c> if [has left audiogram data]; otherwise, <c>false</c>.    
        /// </value>
        public bool HasLeftAudiogramData
        {
            // True when any of the three left curves holds a point; computed on each read, so
            // every change of the point collections must re-raise it.
            get { return (this.LeftAcCurve.ObservableCurvePoints.Count > 0 || this.LeftBcCurve.ObservableCurvePoints.Count > 0 || this.LeftUclCurve.ObservableCurvePoints.Count > 0); }
        }

        /// <summary>    
        /// Gets a value indicating whether [has right audiogram data].    
        /// </summary>
        /// <value>    
        /// <c>true</c> if [has right audiogram data]; otherwise, <c>false</c>.    
        /// </value>
        public bool HasRightAudiogramData
        {
            // Right-ear counterpart, true when any right curve holds a point.
            get { return (this.RightAcCurve.ObservableCurvePoints.Count > 0 || this.RightBcCurve.ObservableCurvePoints.Count > 0 || this.RightUclCurve.ObservableCurvePoints.Count > 0); }
        }

        /// <summary>    
        /// Gets a value indicating whether [left and right audiogram differ].    
        /// </summary>
        /// <value>    
        /// <c>true</c> if [left and right audiogram differ]; otherwise, <c>false</c>.    
        /// </value>
        public bool LeftAndRightAudiogramDiffer
        {
            get
            {
                // Each pair of curves is sorted by frequency and compared with SequenceEqual,
                // which uses the point type's equality; the later checks are skipped once a
                // difference is found, and two empty ears count as equal.
                bool isSimilar = true;

                if (!this.RightAcCurve.ObservableCurvePoints.OrderBy(p => p.Frequency).SequenceEqual(this.LeftAcCurve.ObservableCurvePoints.OrderBy(p => p.Frequency)))
                {
                    isSimilar = false;
                }

                if (isSimilar && !this.RightBcCurve.ObservableCurvePoints.OrderBy(p => p.Frequency).SequenceEqual(this.LeftBcCurve.ObservableCurvePoints.OrderBy(p => p.Frequency)))
                {
                    isSimilar = false;
                }

                if (isSimilar && !this.RightUclCurve.ObservableCurvePoints.OrderBy(p => p.Frequency).SequenceEqual(this.LeftUclCurve.ObservableCurvePoints.OrderBy(p => p.Frequency)))
                {
                    isSimilar = false;
                }

                return !isSimilar;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [configuration supports printing].
        /// </summary>
        /// <value>
        /// <c>true</c> if [configuration supports printing]; otherwise, <c>false</c>.
        /// </value>
        public bool ConfigurationSupportsPrinting
        {
            // Always true here; printing itself is still gated by CanExecutePrintCommand.
            get { return true; }
        }

        /// <summary>    
        /// Gets the right pure tone average.    
        /// </summary>
        /// <value>    
        /// The right pure tone average.    
        /// </value>
        public string RightPureToneAverage
        {
            // Computed from the right air-conduction curve on each read.
            get { return CalculatePureToneAverage(this.RightAcCurve); }
        }

        /// <summary>    
        /// Gets the left pure tone average.    
        /// </summary>
        /// <value>    
        /// The left pure tone average.    
        /// </value>
        public string LeftPureToneAverage
        {
            get { return CalculatePureToneAverage(this.LeftAcCurve); }
        }

        /// <summary>
        /// The grid of frequencies that AdjustToValidFrequency snaps entered keys to; a key is
        /// replaced by the closest entry in this list.
        /// </summary>
        private static readonly List<int> FrequencyList = new List<int>()
        {
            125,
            250,
            500,
            750,
            1000,
            1500,
            2000,
            3000,
            4000,
            6000,
            8000
        };

        /// <summary>
        /// Backing list for CurveTypeSelection, created once for all instances.
        /// </summary>
        private static readonly List<PureToneAudiogramType> _curveTypeSelection = new List<PureToneAudiogramType>() { PureToneAudiogramType.AirConverted, PureToneAudiogramType.BoneConverted, PureToneAudiogramType.UncomfortableLevel };

        /// <summary>
        /// Loads audiogram values from a file.
        /// </summary>
        /// <param name="fullPathAndFileName">Path and file name, e.g. "C:\\AcPreset.csv"</param>
        /// <returns>Dictionary<string, AudiogramCurve> </returns>
        private static IDictionary<string, AudiogramCurve> LoadAudiogramCurvesFromFile(string fullPathAndFileName)
        {
            // Reads a CSV of named preset air-conduction curves and returns them keyed by the name
            // in the first column.
            var acPresetPoints = new Dictionary<string, AudiogramCurve>();
            // -1 means no record limit; a positive value would stop once that many curves have
            // been read.
            int recordsToRead = -1;

            // open the file
            var reader = new StreamReader(fullPathAndFileName);

            // skip the first line
            reader.ReadLine();

            while (acPresetPoints.Count < recordsToRead || recordsToRead == -1)
            {
                // Read line
                string line = reader.ReadLine();

                // A blank line ends reading just like the end of the file, so rows after a blank
                // line are ignored.
                if (line == null || line == string.Empty)
                {
                    break;
                }

                // Expected row layout is a name then six invariant-culture numbers for 500, 1000,
                // 1500, 2000, 3000 and 4000 Hz, for example "Name,20,25,30,35,40,45"; fewer
                // columns throw IndexOutOfRangeException and a non-number throws FormatException.
                var value = Regex.Split(line, ",");

                // Presets are tagged as right-ear curves; the preset command clones the points for
                // the left ear. Levels are taken as read, without snapping to the 5 dB grid.
                var newCurve = new AudiogramCurve { Side = Side.Right };
                newCurve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 500, Level = Convert.ToDouble(value[1], CultureInfo.InvariantCulture) });
                newCurve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 1000, Level = Convert.ToDouble(value[2], CultureInfo.InvariantCulture) });
                newCurve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 1500, Level = Convert.ToDouble(value[3], CultureInfo.InvariantCulture) });
                newCurve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 2000, Level = Convert.ToDouble(value[4], CultureInfo.InvariantCulture) });
                newCurve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 3000, Level = Convert.ToDouble(value[5], CultureInfo.InvariantCulture) });
                newCurve.ObservableCurvePoints.Add(new AudiogramPoint { Frequency = 4000, Level = Convert.ToDouble(value[6], CultureInfo.InvariantCulture) });
                // A repeated name makes Dictionary.Add throw ArgumentException, which the preset
                // command reports as a load failure.
                acPresetPoints.Add(value[0], newCurve);
            }

            // The reader is closed only on this normal path.
            reader.Close();

            return acPresetPoints;
        }

        /// <summary>
        ///  Copy points from SessionData object into a new ObservableCollection<AudiogramPoint>.
        /// </summary>
        /// <param name="points">SessionData points</param>
        /// <returns>New ObservableCollection<AudiogramPoint></returns>
        private ObservableCollection<AudiogramPoint> CopyAudiogramPoints(System.Collections.ArrayList points)
        {
            // This is a collection of all points taken from the SessionData's GetPointsForToneCurve function
            var newObservableCollection = new ObservableCollection<AudiogramPoint>();

            // A null list yields an empty collection; every element must be a TonePoint, otherwise
            // the cast in the loop throws InvalidCastException.
            if (points != null)
            {
                foreach (TonePoint point in points)
                {
                    // Each tone point is wrapped in a new editor point that gets the change
                    // handler, so edits to loaded points enable saving.
                    AudiogramPoint takenPoint = new AudiogramPoint(point);
                    takenPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                    newObservableCollection.Add(takenPoint);
                }
            }

            return newObservableCollection;
        }

        /// <summary>
        /// Handles a change of an audiogram point by enabling saving and refreshing the curves.
        /// </summary>
        /// <param name="sender">Object that invoked the event.</param>
        /// <param name="e">The event arguments.</param>
        private void PbPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any subscribed point both marks the audiogram as changed and
            // redraws every curve.
            this.CanSaveNewAudiogram = true;
            this.RefreshCurves();
        }

        /// <summary>
        /// Refreshes all the curves.
        /// </summary>
        public void RefreshCurves()
        {
            // Raises notifications for all six curves and the three derived flags; the averages
            // are not included and are refreshed separately by UpdatePureToneAverages.
            this.OnPropertyChanged("LeftAcCurve");
            this.OnPropertyChanged("RightAcCurve");
            this.OnPropertyChanged("LeftBcCurve");
            this.OnPropertyChanged("RightBcCurve");
            this.OnPropertyChanged("LeftUclCurve");
            this.OnPropertyChanged("RightUclCurve");
            this.OnPropertyChanged("HasLeftAudiogramData");
            this.OnPropertyChanged("HasRightAudiogramData");
            this.OnPropertyChanged("LeftAndRightAudiogramDiffer");

            // Besides the view-model notifications, each curve raises its own point-collection
            // notification so views bound to the curves themselves redraw too.
            this.RightAcCurve.RaiseObservableCurvePointsChanged();
            this.RightBcCurve.RaiseObservableCurvePointsChanged();
            this.RightUclCurve.RaiseObservableCurvePointsChanged();
            this.LeftAcCurve.RaiseObservableCurvePointsChanged();
            this.LeftBcCurve.RaiseObservableCurvePointsChanged();
            this.LeftUclCurve.RaiseObservableCurvePointsChanged();
        }

        /// <summary>
        /// Add curve points from hearing aid API to the observable
        /// audiogram collections
        /// </summary>
        /// <param name="currGenCurve">
        /// Observable collection in the audiogram editor to add the points to.
        /// </param>
        /// <param name="nextGenSpectrum">
        /// IAudiogramSpectrum of audiogram points from the hearing aid api.
        /// </param>
        private void AddCurrGenCurvePoints(AudiogramCurve currGenCurve, AudiogramSpectrum nextGenSpectrum)
        {
            // A null spectrum is ignored and leaves the curve unchanged; otherwise each point is
            // appended to the curve's existing points.
            if (nextGenSpectrum != null)
            {
                foreach (var nextGenPoint in nextGenSpectrum.Points)
                {
                    var currGenPoint = new AudiogramPoint()
                    {
                        Frequency = nextGenPoint.Frequency,
                        Level = nextGenPoint.Value
                    };
                    // The handler is attached before the flags are set, so later edits to this
                    // point enable saving.
                    currGenPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                    // Normal points keep the masked and no-response flags as the point was
                    // constructed; the other three types set one or both flags.
                    if (nextGenPoint.AudiogramPointType == AudiogramPointType.NoResponse)
                    {
                        currGenPoint.IsNoResponse = true;
                    }

                    if (nextGenPoint.AudiogramPointType == AudiogramPointType.Masked)
                    {
                        currGenPoint.IsMasked = true;
                    }

                    if (nextGenPoint.AudiogramPointType == AudiogramPointType.MaskedNoResponse)
                    {
                        currGenPoint.IsNoResponse = true;
                        currGenPoint.IsMasked = true;
                    }

                    currGenCurve.ObservableCurvePoints.Add(currGenPoint);
                }

                // One collection notification after all points are added redraws the curve once.
                currGenCurve.RaiseObservableCurvePointsChanged();
            }
        }

        /// <summary>
        /// Gets the next gen curve.
        /// </summary>
        /// <param name="currGenCurve">The curr gen curve.</param>
        /// <returns>An IAudiogramSpectrum of the points</returns>
        private AudiogramSpectrum GetNextGenCurve(AudiogramCurve currGenCurve)
        {
            // Converts one editor curve to an audiogram spectrum, mapping the two flags back to a
            // single point type per point.
            List<PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramPoint> points = new List<PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramPoint>();
            AudiogramPointType pointType = AudiogramPointType.Normal;

            foreach (AudiogramPoint point in currGenCurve.ObservableCurvePoints)
            {
                // Reset per point so a previous point's type never carries over.
                pointType = AudiogramPointType.Normal;

                if (point.IsNoResponse)
                {
                    pointType = AudiogramPointType.NoResponse;
                }

                if (point.IsMasked)
                {
                    pointType = AudiogramPointType.Masked;
                }

                // Checked last so a point that is both masked and no-response ends up as
                // MaskedNoResponse rather than as Masked.
                if (point.IsNoResponse && point.IsMasked)
                {
                    pointType = AudiogramPointType.MaskedNoResponse;
                }

                // Convert.ToInt32 rounds the level to the nearest integer with midpoints to even,
                // so 42.5 becomes 42 and 43.5 becomes 44.
                PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramPoint newPoint = new PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramPoint(point.Frequency, Convert.ToInt32(point.Level), pointType);
                points.Add(newPoint);
            }

            // An empty curve becomes null instead of an empty spectrum.
            if (points.Count == 0)
            {
                return null;
            }

            return new AudiogramSpectrum(points);
        }

        /// <summary>
        /// Updates the left side curve.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void UpdateLeftSideCurve(int key, double value)
        {
            // Edits the left curve of the current type with the current modes; the curve type has
            // no other value among the selectable ones, and anything else throws
            // NotSupportedException.
            switch (this.CurrentCurveType)
            {
                case PureToneAudiogramType.AirConverted:
                    this.UpdateCurvePoint(this.LeftAcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.OnPropertyChanged("LeftAcCurve");
                    this.LeftAcCurve.RaiseObservableCurvePointsChanged();
                    break;

                case PureToneAudiogramType.BoneConverted:
                    this.UpdateCurvePoint(this.LeftBcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.OnPropertyChanged("LeftBcCurve");
                    this.LeftBcCurve.RaiseObservableCurvePointsChanged();
                    break;

                case PureToneAudiogramType.UncomfortableLevel:
                    this.UpdateCurvePoint(this.LeftUclCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.OnPropertyChanged("LeftUclCurve");
                    this.LeftUclCurve.RaiseObservableCurvePointsChanged();
                    break;

                default:
                    throw new NotSupportedException();
            }

            // The left ear's has-data flag and the ear difference may change with a single point,
            // so both are re-announced.
            this.OnPropertyChanged("HasLeftAudiogramData");
            this.OnPropertyChanged("LeftAndRightAudiogramDiffer");
        }

        /// <summary>
        /// Updates the right side curve.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void UpdateRightSideCurve(int key, double value)
        {
            // Right-ear counterpart of UpdateLeftSideCurve.
            switch (this.CurrentCurveType)
            {
                case PureToneAudiogramType.AirConverted:
                    this.UpdateCurvePoint(this.RightAcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.OnPropertyChanged("RightAcCurve");
                    this.RightAcCurve.RaiseObservableCurvePointsChanged();
                    break;

                case PureToneAudiogramType.BoneConverted:
                    this.UpdateCurvePoint(this.RightBcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.OnPropertyChanged("RightBcCurve");
                    this.RightBcCurve.RaiseObservableCurvePointsChanged();
                    break;

                case PureToneAudiogramType.UncomfortableLevel:
                    this.UpdateCurvePoint(this.RightUclCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.OnPropertyChanged("RightUclCurve");
                    this.RightUclCurve.RaiseObservableCurvePointsChanged();
                    break;

                default:
                    throw new NotSupportedException();
            }

            this.OnPropertyChanged("HasRightAudiogramData");
            this.OnPropertyChanged("LeftAndRightAudiogramDiffer");
        }

        /// <summary>
        /// Updates the binaural curve.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private void UpdateBinauralCurve(int key, double value)
        {
            // Writes the same frequency, level and flags to both ears; with the toggle rule in
            // UpdateCurvePoint, an ear already holding that level loses the point while the other
            // ear gains or changes it.
            switch (this.CurrentCurveType)
            {
                case PureToneAudiogramType.AirConverted:
                    this.UpdateCurvePoint(this.RightAcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.UpdateCurvePoint(this.LeftAcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    break;

                case PureToneAudiogramType.BoneConverted:
                    this.UpdateCurvePoint(this.RightBcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.UpdateCurvePoint(this.LeftBcCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    break;

                case PureToneAudiogramType.UncomfortableLevel:
                    this.UpdateCurvePoint(this.RightUclCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    this.UpdateCurvePoint(this.LeftUclCurve, key, value, this.IsMaskedMode, this.IsNoResponseMode);
                    break;

                default:
                    throw new NotSupportedException();
            }

            // Both ears changed, so a full refresh replaces the per-curve notifications of the
            // one-ear methods.
            this.RefreshCurves();
        }

        /// <summary>
        /// Calculates the pure tone average.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <returns>The pure tone average.</returns>
        public static string CalculatePureToneAverage(AudiogramCurve curve)
        {
            // The first point at each of 500, 1000 and 2000 Hz that is not marked no-response is
            // used; masked points count.
            var frequency500 = curve.ObservableCurvePoints.Where(point => (point.Frequency == 500) && (!point.IsNoResponse)).FirstOrDefault();
            var frequency1000 = curve.ObservableCurvePoints.Where(point => (point.Frequency == 1000) && (!point.IsNoResponse)).FirstOrDefault();
            var frequency2000 = curve.ObservableCurvePoints.Where(point => (point.Frequency == 2000) && (!point.IsNoResponse)).FirstOrDefault();

            // If any of the three frequencies is missing or only has no-response points, the
            // translated no-data text is returned instead of a number.
            if (frequency500 == null || frequency1000 == null || frequency2000 == null)
            {
                return UITranslator.GetString(ProFitStringKeys.IDS_AUDIOGRAM_NUMERIC_NO_DATA);
            }

            // Levels are doubles, so the division is not truncated: 20, 25 and 40 give 85 / 3 =
            // 28.33, shown as "28".
            double average = (frequency500.Level + frequency1000.Level + frequency2000.Level) / 3;

            // Math.Round with its default rounds midpoints to the even neighbour, and the number
            // is formatted for the current culture.
            return Math.Round(average).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Adjusts to valid frequencies.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Adjusted number.</returns>
        private static int AdjustToValidFrequency(double value)
        {
            // Picks the list entry with the smallest absolute distance; OrderBy is stable, so on a
            // tie the earlier, lower frequency wins: 625 gives 500, 5000 gives 4000, 900 gives
            // 1000.
            return FrequencyList
                .Select(frequency => new { frequency, difference = Math.Abs(frequency - value) })
                .OrderBy(diffItem => diffItem.difference)
                .First()
                .frequency;
        }

        /// <summary>
        /// Adjusts to valid levels.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>Adjusted level.</returns>
        public static int AdjustToValidLevel(double level)
        {
            // Rounds to the nearest multiple of 5 with midpoints away from zero, then clamps to
            // -10..130: 37 gives 35, 37.5 gives 40, -12.5 gives -15 then -10, 133 gives 135 then
            // 130.
            int roundedValue = 5 * (int)Math.Round(level / 5, MidpointRounding.AwayFromZero);

            if (roundedValue < -10)
            {
                roundedValue = -10;
            }
            else if (roundedValue > 130)
            {
                roundedValue = 130;
            }

            return roundedValue;
        }

        /// <summary>
        /// Update the Audiogram curve points
        /// </summary>
        /// <param name="curve">AudiogramCurve curve</param>
        /// <param name="key">int key</param>
        /// <param name="value">double value</param>
        /// <param name="isMaskedMode">bool isMaskedMode</param>
        /// <param name="isNoResponseMode">bool isNoResponseMode</param>
        private void UpdateCurvePoint(AudiogramCurve curve, int key, double value, bool isMaskedMode, bool isNoResponseMode)
        {
            // Despite its name this flag means a point at the frequency already exists; oldPoint
            // is set only when that point is to be removed.
            bool newRecord = false;
            AudiogramPoint oldPoint = null;

            // A null curve makes the whole method a no-op.
            if (curve != null)
            {
                foreach (var point in curve.ObservableCurvePoints)
                {
                    // Only the first point at the frequency is considered, because the loop breaks
                    // after it.
                    if (point.Frequency == key)
                    {
                        newRecord = true;

                        // Entering the level already stored at that frequency marks the point for
                        // removal, so entering the same value twice toggles the point off; its
                        // flags are not changed in that case.
                        if (point.Level.CompareTo(value) == 0)
                        {
                            oldPoint = point;
                            break;
                        }

                        // A different level overwrites the level and both flags from the current
                        // modes, so switching masked mode off and re-entering a level unmasks the
                        // point.
                        point.Level = value;
                        point.IsMasked = isMaskedMode;
                        point.IsNoResponse = isNoResponseMode;
                        break;
                    }
                }

                // No point at this frequency yet, so a new one is created with the handler
                // attached before its values are set.
                if (!newRecord)
                {
                    AudiogramPoint pbPoint = new AudiogramPoint();
                    pbPoint.PropertyChanged += new PropertyChangedEventHandler(this.PbPoint_PropertyChanged);
                    pbPoint.Frequency = key;
                    pbPoint.Level = value;
                    pbPoint.IsMasked = isMaskedMode;
                    pbPoint.IsNoResponse = isNoResponseMode;
                    curve.ObservableCurvePoints.Add(pbPoint);
                }

                if (oldPoint != null)
                {
                    // Removal happens after the loop because removing from the collection inside
                    // its own foreach would throw an InvalidOperationException.
                    curve.ObservableCurvePoints.Remove(oldPoint);
                }
            }
        }

        /// <summary>
        /// Gets the speech audiogram.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="side">The side.</param>
        /// <param name="intensity">The intensity.</param>
        /// <param name="intensity2">The intensity2.</param>
        /// <returns>A speech audiogram.</returns>
        private SpeechAudiometryAudiogram GetSpeechAudiogram(SpeechAudiogramType type, Side side, int intensity, int? intensity2 = 0)
        {
            // Builds a single-point speech audiogram; every measuring-condition field except the
            // first signal output is fixed, and that one follows the side.
            MeasuringCondition measuringCondition = new MeasuringCondition();

            // A Side value other than these three leaves the first signal output as the new
            // condition holds it.
            switch (side)
            {
                case Side.Left:
                    measuringCondition.SignalOutput1 = SignalOutput.Left;
                    break;
                case Side.Right:
                    measuringCondition.SignalOutput1 = SignalOutput.Right;
                    break;
                case Side.Binaural:
                    measuringCondition.SignalOutput1 = SignalOutput.Binaural;
                    break;
            }

            measuringCondition.SignalOutput2 = SignalOutput.Nothing;
            measuringCondition.Condition1 = Condition.Ear;
            measuringCondition.Condition2 = Condition.MeasuringTone;
            measuringCondition.SignalType1 = Signal.Undefined00;
            measuringCondition.SignalType2 = Signal.TestSignal;
            measuringCondition.AuxParm1 = AUXParm.WithoutMaskOtherEar;
            measuringCondition.AuxParm2 = AUXParm.Undefined01;
            measuringCondition.dBWeighting1 = dbWeighting.dBA;
            measuringCondition.dBWeighting2 = dbWeighting.Lin;

            SpeechAudiometryAudiogram speechAudiogram = new SpeechAudiometryAudiogram(type, measuringCondition);

            SpeechPoint point = new SpeechPoint();
            // Intensities are narrowed to short when stored in the point.
            point.Intensity1 = (short)intensity;

            // The second intensity is stored only for binaural points with a value; when the
            // caller passes nothing, the default 0 counts as a value and is stored.
            if (side == Side.Binaural && intensity2.HasValue)
            {
                point.Intensity2 = (short)intensity2.Value;
            }

            speechAudiogram.AddPoint(point);

            return speechAudiogram;
        }

        /// <summary>
        /// Gets the speech word recognition audiogram.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="intensity">The intensity (presentation level).</param>
        /// <param name="percent">The percent.</param>
        /// <param name="intensity2">The intensity2 (presentation level).</param>
        /// <returns>A speech word recognition audiogram.</returns>
        private SpeechAudiometryAudiogram GetSpeechWordRecognitionAudiogram(Side side, int intensity, int percent, int? intensity2 = 0)
        {
            // Same fixed measuring condition as GetSpeechAudiogram, but the audiogram type is
            // always word recognition.
            MeasuringCondition measuringCondition = new MeasuringCondition();

            switch (side)
            {
                case Side.Left:
                    measuringCondition.SignalOutput1 = SignalOutput.Left;
                    break;
                case Side.Right:
                    measuringCondition.SignalOutput1 = SignalOutput.Right;
                    break;
                case Side.Binaural:
                    measuringCondition.SignalOutput1 = SignalOutput.Binaural;
                    break;
            }

            measuringCondition.SignalOutput2 = SignalOutput.Nothing;
            measuringCondition.Condition1 = Condition.Ear;
            measuringCondition.Condition2 = Condition.MeasuringTone;
            measuringCondition.SignalType1 = Signal.Undefined00;
            measuringCondition.SignalType2 = Signal.TestSignal;
            measuringCondition.AuxParm1 = AUXParm.WithoutMaskOtherEar;
            measuringCondition.AuxParm2 = AUXParm.Undefined01;
            measuringCondition.dBWeighting1 = dbWeighting.dBA;
            measuringCondition.dBWeighting2 = dbWeighting.Lin;

            SpeechAudiometryAudiogram speechAudiogram = new SpeechAudiometryAudiogram(SpeechAudiogramType.WordRecognition, measuringCondition);

            SpeechPoint point = new SpeechPoint();
            point.Intensity1 = (short)intensity;
            // The score is stored as a short alongside the presentation level in the same point.
            point.ScorePct = (short)percent;

            // As in GetSpeechAudiogram, the second presentation level is kept only for binaural
            // points with a value.
            if (side == Side.Binaural && intensity2.HasValue)
            {
                point.Intensity2 = (short)intensity2.Value;
            }

            speechAudiogram.AddPoint(point);

            return speechAudiogram;
        }

        /// <summary>
        /// Creates new ObservableCurvePoints for the audiogram curve.
        /// </summary>
        /// <param name="audiogramChanged">A value indicating whether the audiogram values changed.</param>
        /// <param name="curve">The audiogram curve.</param>
        private void CreateNewObservableCurvePoints(AudiogramCurve curve, bool audiogramChanged)
        {
            // Only the point collection is replaced; the curve object and its subscribers stay,
            // and the dropped points are simply no longer part of the curve.
            curve.ObservableCurvePoints = new ObservableCollection<AudiogramPoint>();

            // The caller decides whether this counts as a change, typically by passing whether
            // points existed before.
            if (audiogramChanged)
            {
                this.CanSaveNewAudiogram = true;
            }
        }

        /// <summary>
        /// Determines whether the audiogram editor's OK action can be performed.
        /// </summary>
        /// <returns><c>true</c> if a new audiogram can be saved.</returns>
        protected override bool CanPerformOkAction()
        {
            // OK is enabled exactly when the dirty flag is set; CanSaveNewAudiogram's setter
            // re-checks this on each assignment.
            return this.CanSaveNewAudiogram;
        }

        /// <summary>
        /// Perform the audiogram editor's OK action.
        /// </summary>
        /// <returns>True.</returns>
        protected override bool PerformOkAction()
        {
            // Has no work of its own and always lets the OK action proceed.
            return true;
        }

        /// <summary>
        /// Perform the audiogram editor's 'Cancel' action.
        /// </summary>
        /// <returns>True if we should proceed with the cancel operation, False if we should not.</returns>
        protected override bool PerformCancelAction()
        {
            bool shouldProceed = true;

            // The prompt appears only when there are unsaved changes; answering No stops the
            // cancel and keeps the editor open, while Yes or no prompt at all lets it proceed.
            if (this.CanSaveNewAudiogram &&
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.IDS_PROFIT_WORKFLOW_SAVE_CONTINUE_MESSAGE),
                    UITranslator.GetString(ProFitStringKeys.IDS_AUDIOGRAM_SAVE_CONFIRMATION),
                    Shared.Framework.MVVM.MessageBoxButtons.YesNo,
                    CustomMessageBoxIcon.Information) == CustomMessageBoxResult.No)
            {
                shouldProceed = false;
            }

            return shouldProceed;
        }

        /// <summary>
        /// Gets the accordion view model.
        /// </summary>
        /// <value>
        /// The accordion view model.
        /// </value>
        public AccordionViewModel AccordionViewModel { get; private set; }


        /// <summary>
        /// Gets the working message view.
        /// </summary>
        /// <value>
        /// The working message view.
        /// </value>
        public UserControl OverlayView { get; private set; }

        /// <summary>
        /// Gets a value indicating if the message overlay should be visible.
        /// </summary>
        /// <value>
        /// A value indicating the overlay message visibility.
        /// </value>
        public bool IsOverlayVisible { get; private set; }

        /// <summary>
        /// Shows the overlay.
        /// </summary>
        /// <param name="view">The overlay message to display.</param>
        public void ShowOverlay(AudiogramOverlayView view)
        {
            // Replaces any overlay already shown; the two properties are auto-properties, so their
            // notifications are raised by hand.
            this.OverlayView = view;
            this.IsOverlayVisible = true;
            this.OnPropertyChanged("OverlayView");
            this.OnPropertyChanged("IsOverlayVisible");
        }

        /// <summary>
        /// Removes the overlay.
        /// </summary>
        public void CloseOverlay()
        {
            // Clears the overlay and hides it; used as the close callback of the progress, success
            // and failure overlays.
            this.OverlayView = null;
            this.IsOverlayVisible = false;

            this.OnPropertyChanged("OverlayView");
            this.OnPropertyChanged("IsOverlayVisible");
        }
    }
}
