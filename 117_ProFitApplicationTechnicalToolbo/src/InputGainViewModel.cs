/*
 * Builds the Input / Gain charts of the technical toolbox. For each side it reads the model's
 * per-channel input/gain and input/output spectra for the current preset, keeps only the channels
 * whose center frequency appears in the hearing aid's channel configuration, and turns them into
 * two curve calculation view models. The chart's view state is loaded from a settings file in the
 * constructor, captured and reapplied around every refresh, and written back on dispose. A nested
 * command exports the same per-channel curves of one side to CSV, either as gain or as output
 * level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.MVC;
using ProFit.Application.TechnicalToolbox.ModelingView;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using Zenrovio.Graphing.GraphPrimitives;

namespace ProFit.Application.TechnicalToolbox
{
    public class InputGainViewModel : SideAwareGraphViewModel
    {
        public override string Title => "Input / Gain";

        private LinearAxis _xAxis = new LinearAxis();
        private ColorPicker _colorPicker = new ColorPicker();
        
        /// <summary>
        /// Per-user file in the local application data folder. It is read once in the constructor
        /// and overwritten in Dispose, so the chart's view state carries over to the next instance.
        /// </summary>
        protected readonly string SettingsFile =
            Path.Combine(AppPathManager.LocalApplicationDataDirectory, "TechToolbox.InputGain.settings");

        public InputGainViewModel(FittingModel fittingModel) 
            : base(fittingModel)
        {
            // Gain selects the input/gain spectra and dBSPL the input/output spectra, giving one
            // command for each combination of side and unit.
            ExportRightInputGainCommand = new ExportInputBasedCurvesCommand(fittingModel, Side.Right, LevelUnit.Gain);
            ExportLeftInputGainCommand = new ExportInputBasedCurvesCommand(fittingModel, Side.Left, LevelUnit.Gain);
            ExportRightInputOutputCommand = new ExportInputBasedCurvesCommand(fittingModel, Side.Right, LevelUnit.dBSPL);
            ExportLeftInputOutputCommand = new ExportInputBasedCurvesCommand(fittingModel, Side.Left, LevelUnit.dBSPL);

            // Same range the XAxis getter applies when it has to recreate the axis.
            XAxis.SetAxisData(0,125,0);

            // A missing file is simply skipped. Unreadable or invalid content is logged at Info
            // level and swallowed, so construction still completes.
            try
            {
                if (File.Exists(SettingsFile))
                {
                    RestoreViewState(File.ReadAllText(SettingsFile));
                }
            }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(GetType()).Info("Unable to restore Tech Toolbox Input/Gain settings", e);
            }
        }

        public ICommand ExportRightInputGainCommand { get; private set; }
        public ICommand ExportLeftInputGainCommand { get; private set; }
        public ICommand ExportRightInputOutputCommand { get; private set; }
        public ICommand ExportLeftInputOutputCommand { get; private set; }

        public override void RefreshCurves()
        {
            // Once the model is disposed, a refresh does nothing.
            if (FittingModel.IsDisposed)
            {
                return;
            }
            // CompactOnce makes the next blocking full collection also compact the large object
            // heap, and the forced GC.Collect right after is that collection; the runtime then
            // resets the mode to Default.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            // Captured before the curve view models are replaced, so the user's view state can be
            // reapplied to the new ones at the end.
            var originalViewState = CaptureViewState();

            // A new picker for each refresh, shared by the input/gain and input/output view
            // models.
            _colorPicker = new ColorPicker();

            Tree<Curve> leftInputGainCurves = null;
            Tree<Curve> rightInputGainCurves = null;
            Tree<Curve> leftOutputGainCurves = null;
            Tree<Curve> rightOutputGainCurves = null;


            lock (CurvesLock)
            {
                // Both sides are built in parallel while CurvesLock is held. Each iteration writes
                // only the locals of its own side, chosen by comparing the instrument reference
                // with the left instrument.
                Parallel.ForEach(new[] { FittingModel.LeftFittingInstrument, FittingModel.RightFittingInstrument }, fi =>
                    {

                        var inputGainCurves = CreateInputGainCurves(fi);
                        var outputGainCurves = CreateInputOutputCurves(fi);

                        if (fi == FittingModel.LeftFittingInstrument)
                        {
                            leftInputGainCurves = inputGainCurves;
                            leftOutputGainCurves = outputGainCurves;
                        }
                        else
                        {
                            rightInputGainCurves = inputGainCurves;
                            rightOutputGainCurves = outputGainCurves;
                        }
                    }
                );
            }

            // Neither side produced input/gain curves, for example because no instrument has model
            // curves for its preset. The current charts are left as they are.
            if (leftInputGainCurves?.Value == null && rightInputGainCurves?.Value == null)
            {
                return;
            }

            var inputVm = CreateViewModel(leftInputGainCurves, rightInputGainCurves, _colorPicker);
            InitializeViewModelCalculations(inputVm);

            // CurveCalculations is replaced only when input/output curves also exist for at least
            // one side; otherwise the previous list stays.
            if (leftOutputGainCurves?.Value == null && rightOutputGainCurves?.Value == null)
            {
                return;
            }
            
            var outputVm = CreateViewModel(leftOutputGainCurves, rightOutputGainCurves, _colorPicker);
            InitializeViewModelCalculations(outputVm);

            CurveCalculations = new List<CurveCalculationViewModel>
            {
                inputVm,
                outputVm
            };

            _ignoredLinesInViewState.Clear();
            RestoreViewState(originalViewState);
        }

        public LinearAxis XAxis
        {
            get
            {
                // Recreated with the 0 to 125 range whenever the field is null.
                if (_xAxis == null)
                {
                    _xAxis = new LinearAxis();
                    _xAxis.SetAxisData(0, 125, 0);
                }
                return _xAxis;
            }
        }

        private Tree<Curve> CreateInputGainCurves(IFittingInstrument fittingInstrument)
        {
            // Returns null when the instrument has no input/gain model curves for the input source
            // of its current preset. Otherwise it returns a root node labelled Input/Gain with one
            // child curve per kept channel.
            var fittingChannels = fittingInstrument.GetModelCurves<InputGainSpectrums>(fittingInstrument.CurrentPresetIndex.ToMecoModelInputSource())?.AsDictionary();

            if (fittingChannels == null)
            {
                return null;
            }
            
            var inputGainRoot = new Tree<Curve>
            {
                Value = new Curve
                {
                    LegendText = "Input/Gain"
                }
            };

            // Keeps only spectra keyed by a configured channel center. Example: spectra at 250,
            // 500 and 1000 Hz with channel centers 500 and 1000 give two children, Ch. 0 (500 Hz)
            // and Ch. 1 (1000 Hz).
            var channelCenters = fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Select(c => c.ModelCenterFrequency).AsReadOnlyList();
            fittingChannels = fittingChannels.Where(e => channelCenters.Contains(e.Key)).ToDictionary();

            // The index counts kept channels in dictionary enumeration order, not their position
            // in the channel configuration.
            int index = 0;

            foreach (var channel in fittingChannels)
            {
                inputGainRoot.SubValues.Add(ConvertToGraphCurves(new SpectrumCalculation(channel.Value, $"Ch. {index} ({channel.Key} Hz)")));
                index++;
            }

            return inputGainRoot;
        }

        private Tree<Curve> CreateInputOutputCurves(IFittingInstrument fittingInstrument)
        {
            // Same steps as CreateInputGainCurves, but it reads the input/output spectra and
            // labels the root Input/Output.
            var fittingChannels = fittingInstrument.GetModelCurves<InputOutputSpectrums>(fittingInstrument.CurrentPresetIndex.ToMecoModelInputSource())?.AsDictionary();

            if (fittingChannels == null)
            {
                return null;
            }

            var inputGainRoot = new Tree<Curve>
            {
                Value = new Curve
                {
                    LegendText = "Input/Output"
                }
            };

            var channelCenters = fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Select(c => c.ModelCenterFrequency).AsReadOnlyList();
            fittingChannels = fittingChannels.Where(e => channelCenters.Contains(e.Key)).ToDictionary();

            int index = 0;

            foreach (var channel in fittingChannels)
            {
                inputGainRoot.SubValues.Add(ConvertToGraphCurves(new SpectrumCalculation(channel.Value, $"Ch. {index} ({channel.Key} Hz)")));
                index++;
            }

            return inputGainRoot;
        }

        protected override void Dispose(bool disposing)
        {
            // Saves the view state only on explicit disposal with a model present. Write failures
            // are logged and ignored, so disposal continues.
            if (disposing && FittingModel != null)
            {
                try
                {
                    File.WriteAllText(SettingsFile, CaptureViewState());
                }
                catch (Exception e)
                {
                    BasicLogManager.GetLogger(GetType()).Info("Unable to save Tech Toolbox Input/Gain settings", e);
                }
            }
        }

        /// <summary>
        /// Exports one side's per-channel curves to CSV. LevelUnit.Gain selects input/gain curves
        /// and dBSPL selects input/output curves.
        /// </summary>
        public class ExportInputBasedCurvesCommand : ICommand
        {
            private readonly FittingModel _fittingModel;
            private readonly Side _side;
            private readonly LevelUnit _levelUnit;

            public ExportInputBasedCurvesCommand(FittingModel fittingModel, Side side, LevelUnit levelUnit)
            {
                _fittingModel = fittingModel;
                _side = side;
                _levelUnit = levelUnit;
            }

            public bool CanExecute(object parameter)
            {
                // Always executable; Execute itself returns without exporting when there is
                // nothing to write.
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                var fittingInstrument = GetFittingInstrument();
                var curves = GetNamedInputCurves(fittingInstrument, _levelUnit);

                // A missing instrument, missing model curves or no matching channel all end here
                // without any output.
                if (curves == null || curves.Count == 0)
                {
                    return;
                }

                // The instrument is passed as the left or right argument according to the side,
                // with null in the other. The x values of the export are the keys of the first
                // channel's curve.
                ExportToCSV.ExportCSV(
                    _side == Side.Left ? fittingInstrument : null,
                    _side == Side.Right ? fittingInstrument : null,
                    curves,
                    curves[0].Curve.Keys.AsReadOnlyList());
            }

            private IFittingInstrument GetFittingInstrument()
            {
                return _side == Side.Left
                    ? _fittingModel.LeftFittingInstrument
                    : _fittingModel.RightFittingInstrument;
            }

            /// <summary>
            /// Uses the same input source, channel filter and Ch. n labels as the chart path, but
            /// returns named curves that hold each spectrum as a dictionary for the CSV.
            /// </summary>
            private static IReadOnlyList<NamedCurve> GetNamedInputCurves(IFittingInstrument fittingInstrument, LevelUnit levelUnit)
            {
                if (fittingInstrument == null)
                {
                    return null;
                }

                var mode = fittingInstrument.CurrentPresetIndex.ToMecoModelInputSource();

                // As on the chart path, an instrument without curves (an unfitted side) exports
                // nothing.
                var fittingChannels = levelUnit == LevelUnit.Gain
                        ? fittingInstrument.GetModelCurves<InputGainSpectrums>(mode)?.AsDictionary()
                        : fittingInstrument.GetModelCurves<InputOutputSpectrums>(mode)?.AsDictionary();

                if (fittingChannels == null)
                {
                    return null;
                }

                var channelCenters = fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Select(c => c.ModelCenterFrequency).AsReadOnlyList();
                fittingChannels = fittingChannels.Where(e => channelCenters.Contains(e.Key)).AsDictionary();

                List<NamedCurve> curves = new List<NamedCurve>(fittingChannels.Count);

                int index = 0;

                foreach (var channel in fittingChannels)
                {
                    // FormattableString.Invariant formats the center frequency regardless of the
                    // current culture, so the CSV column names do not depend on regional settings.
                    curves.Add(new NamedCurve(FormattableString.Invariant($"Ch. {index} ({channel.Key} Hz)"), channel.Value.ToDictionary()));
                    index++;
                }

                return curves;
            }

            /// <summary>Gets a value indicating whether this is available.</summary>
            /// <value>True if this object is available, false if not.</value>
            public bool IsAvailable => GetFittingInstrument().VirtualHearingAid != null;
        }
    }
}
