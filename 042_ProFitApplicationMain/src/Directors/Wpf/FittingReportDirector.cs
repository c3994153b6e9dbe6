/*
 * Builds the ordered list of printable pages for a fitting report and provides the data each page
 * binds to. GetPageViewModels collects session-notes pages first, then the right side's pages,
 * then the left side's, each through an add callback. Which sections appear depends on include
 * flags fixed at construction and on what each instrument supports. Every fitting graph gets its
 * own child CompositionContainer filled with report-specific exports; these containers are kept
 * until Dispose releases them and clears cached legend objects. Graph views are laid out
 * off-screen before they are added, so their legends can be built. Tone-sequence members forward
 * to the manager held by the fitting state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.FittingReport;
using ProFit.Application.Main.FittingViewsServices;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
#pragma warning disable CS1591
    /// <summary>
    /// Director for creating reports for ProFit controlled fittings.
    /// </summary>
    public class FittingReportDirector : ReportDirector, IGenerateToneSequenceProvider
    {
        /// <summary>
        /// Section switches fixed at construction. The graph-related ones are further gated per
        /// instrument in AddReportPageViewModelsForSide, so a true value there only permits the
        /// section. The channel-values flag applies to every included side, and the session-notes
        /// flag applies to the whole report.
        /// </summary>
        private readonly bool _includeGraphs;
        private readonly bool _includeChannelSpecificValues;
        private readonly bool _includeStreaming;
        private readonly bool _includeSessionNotes;
        private readonly bool _includeAutoRealEarGraphs;
        private readonly bool _includeAutoFitGraphs;
        /// <summary>
        /// One child container for each graph view model built by CreateFittingGraphViewModel. The
        /// list owns them and Dispose disposes each one, so an entry removed before then leaves its
        /// container undisposed.
        /// </summary>
        private readonly List<CompositionContainer> _graphContainers = new List<CompositionContainer>();

        /// <summary>
        /// No pages are built here; all of that work happens when GetPageViewModels runs.
        /// </summary>
        public FittingReportDirector(
            ProFitFittingController fittingController,
            bool includeGraphs,
            bool includeChannelSpecificValues,
            bool includeStreaming,
            bool includeSessionNotes,
            bool includeAutoRealEarGraphs,
            bool includeAutoFitGraphs)
            : base(fittingController)
        {
            _includeGraphs = includeGraphs;
            _includeChannelSpecificValues = includeChannelSpecificValues;
            _includeStreaming = includeStreaming;
            _includeSessionNotes = includeSessionNotes;
            _includeAutoRealEarGraphs = includeAutoRealEarGraphs;
            _includeAutoFitGraphs = includeAutoFitGraphs;
        }

        /// <summary>
        /// Returns a fixed literal, which is not run through UITranslator as PageTitle is.
        /// </summary>
        public override string Description
        {
            get { return "!Fitting Report"; }
        }

        public override string PageTitle
        {
            get
            {
                // Looked up on each read, so it follows the translator's current strings.
                return UITranslator.GetString(
                    ProFitStringEnums.ProFitStringKeys.UI_NewReportDirectorFittingReportTitle);
            }
        }

        /// <summary>
        /// Pages come out in a fixed order: session notes, then every right-side page, then every
        /// left-side page. Each helper appends through viewModels.Add, so the list order is the
        /// call order below. A side that is not included adds nothing.
        /// </summary>
        protected override IEnumerable<ReportPageViewModel> GetPageViewModels(
            CompositionContainer rightSideContainer,
            CompositionContainer leftSideContainer,
            Size availableContentArea)
        {
            var viewModels = new List<ReportPageViewModel>();
            AddReportPageViewModelsForSessionNotes(
                availableContentArea,
                viewModels.Add);
            AddReportPageViewModelsForSide(
                rightSideContainer,
                Side.Right,
                availableContentArea,
                viewModels.Add);
            AddReportPageViewModelsForSide(
                leftSideContainer,
                Side.Left,
                availableContentArea,
                viewModels.Add);
            return viewModels;
        }

        /// <summary>
        /// Left empty because graph pages are already measured, arranged and given legends when
        /// they are created in AddReportPageViewModelsForSide.
        /// </summary>
        public override void BeforePrinting(IEnumerable<ReportPageViewModel> viewModels)
        {
        }

        /// <summary>
        /// The main report page and the channel-values page share one FittingReportViewModel, and
        /// both bind to its FittingReportInstrument. Every other page binds to its own
        /// ContentViewModel, which is null for session-notes pages because they set only Content.
        /// </summary>
        public override object GetDataContext(ReportPageViewModel reportPageViewModel)
        {
            if (reportPageViewModel.ContentViewModel is FittingReportViewModel fittingReportViewModel)
            {
                return fittingReportViewModel.FittingReportInstrument;
            }

            return reportPageViewModel.ContentViewModel;
        }

        /// <summary>
        /// Runs the base disposal first, then disposes every graph child container collected by
        /// CreateFittingGraphViewModel. Last, it clears the legend objects that LegendHelper
        /// gathered during off-screen layout.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (CompositionContainer graphContainer in _graphContainers)
            {
                graphContainer.Dispose();
            }

            LegendHelper.ClearUnloadedGraphLegendObjects();
        }

        private void AddReportPageViewModelsForSessionNotes(
            Size availableContentArea,
            Action<ReportPageViewModel> addReportPageViewModel)
        {
            if (_includeSessionNotes)
            {
                // FindResource throws when the key is missing, so the application resources must
                // define this style. The style sets the measured size and is also assigned to each
                // page emitted mid-loop.
                var tempMarkdownTextBlock = new MarkdownTextBlock
                {
                    Style = System.Windows.Application.Current.FindResource("bodyMarkdownTextStyle") as Style
                };

                var markdownBuilder = new StringBuilder();
                // Splitting on Environment.NewLine with StringSplitOptions.None keeps empty lines
                // as paragraph breaks. An empty notes string still yields one empty line and
                // therefore one page.
                string[] markdownLines = State.SessionNotes.GetFittingReportMarkdown().Split(
                    new[]
                    {
                        Environment.NewLine
                    },
                    StringSplitOptions.None);
                foreach (string line in markdownLines)
                {
                    // Snapshot of the text before this line, restored if the whole line turns out
                    // not to fit.
                    string previousMdText = markdownBuilder.ToString();
                    markdownBuilder.Append(line);
                    tempMarkdownTextBlock.Markdown = markdownBuilder.ToString();

                    // Infinite height makes DesiredSize report the full height the text needs,
                    // which the check below compares against the page height.
                    tempMarkdownTextBlock.Measure(
                        new Size(availableContentArea.Width, double.PositiveInfinity));
                    tempMarkdownTextBlock.Arrange(
                        new Rect(0, 0, availableContentArea.Width, availableContentArea.Height));

                    // Does the page exceed the page height?
                    if (tempMarkdownTextBlock.DesiredSize.Height > availableContentArea.Height)
                    {
                        // Re-measure the previous version of the text for this line to fill the current page
                        markdownBuilder.Clear();
                        markdownBuilder.Append(previousMdText);
                        // Splits only on single spaces, so the overflowing line is refilled word
                        // by word, with a trailing space appended after each word.
                        string[] markdownWords = line.Split(
                            new[]
                            {
                                " "
                            },
                            StringSplitOptions.None);
                        foreach (string word in markdownWords)
                        {
                            // Text that fit before this word; it becomes the content of the
                            // emitted page if this word overflows.
                            string previousLineText = markdownBuilder.ToString();
                            markdownBuilder.Append(word);
                            markdownBuilder.Append(' ');
                            tempMarkdownTextBlock.Markdown = markdownBuilder.ToString();

                            tempMarkdownTextBlock.Measure(
                                new Size(availableContentArea.Width, double.PositiveInfinity));
                            tempMarkdownTextBlock.Arrange(
                                new Rect(0, 0, availableContentArea.Width, availableContentArea.Height));

                            // Add the page if the page exceeds the height
                            if (tempMarkdownTextBlock.DesiredSize.Height > availableContentArea.Height)
                            {
                                // Add a page with the content that's within the height constraints
                                addReportPageViewModel(
                                    new ReportPageViewModel
                                    {
                                        Content = new MarkdownTextBlock
                                        {
                                            Markdown = previousLineText,
                                            FontFamily = tempMarkdownTextBlock.FontFamily,
                                            Style = tempMarkdownTextBlock.Style
                                        }
                                    });

                                // Start the next page, carrying over what would have exceeded the next page
                                markdownBuilder.Clear();
                                markdownBuilder.Append(word);
                                markdownBuilder.Append(' ');
                            }
                        }

                        // Account for the lost line break
                        markdownBuilder.AppendLine();
                    }

                    // Restores the line break that splitting removed. This runs for every line,
                    // whether or not the line was split across pages.
                    markdownBuilder.AppendLine();
                }

                // Whatever remains after the last line becomes the final page. The scratch block
                // is handed over as that page's content rather than copied.
                tempMarkdownTextBlock.Markdown = markdownBuilder.ToString();
                addReportPageViewModel(
                    new ReportPageViewModel
                    {
                        Content = tempMarkdownTextBlock
                    });
            }
        }

        /// <summary>
        /// Add all available ReportPageViewModels for the instrument on the given side.
        /// </summary>
        /// <param name="container">The ExportProvider for this side.</param>
        /// <param name="side">The side.</param>
        /// <param name="availableContentArea">The Size's width and height of the region available for each report
        /// page's content.</param>
        /// <param name="addReportPageViewModel">Callback used to add each ReportPageViewModel.</param>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Long method, but hard to refactor with the methods it calls requiring the expected WPF UI thread.")]
        private void AddReportPageViewModelsForSide(
            CompositionContainer container,
            Side side,
            Size availableContentArea,
            Action<ReportPageViewModel> addReportPageViewModel)
        {
            // Sides that the current feature does not support add no pages at all.
            if (!FeatureSupportedSide.IsSideIncluded(side))
            {
                return;
            }

            IFittingInstrument instrument = State.FittingInstruments[side];
            // Graph sections need a virtual hearing aid and an instrument that is not a CROS
            // transmitter. Every graph-related flag below is ANDed with this.
            bool getGraphsAvailable = instrument.VirtualHearingAid != null &&
                                      instrument.CrosDeviceType != CrosDeviceType.Transmitter;

            bool includeGraphs = getGraphsAvailable && _includeGraphs;

            string imageFilePath, legendFilePath;
            // Called whatever the flags are. The out paths are used only by the AutoRealEar image
            // page, which also requires this call to succeed.
            bool hasImageFilePaths = instrument.AutoRealEarMeasurementDataManager
                .TryGetGraphAndLegendPathsForCurrentInstrumentState(out imageFilePath, out legendFilePath, true);
            bool includeAutoRealEarGraphs = getGraphsAvailable &&
                                            _includeAutoRealEarGraphs &&
                                            hasImageFilePaths;

            // The previous AutoRealEar measurement drives the full-page AutoRealEar graph. That
            // page is skipped when there is no measurement, even if the image paths above exist.
            RemTargetMatchModel realEarData = instrument.AutoRealEarMeasurementDataManager
                .GetPreviousAutoRealEarMeasurementDataModel();
            bool includeAutoRealEarFullPrintableData = getGraphsAvailable &&
                                                       _includeAutoRealEarGraphs && realEarData != null;

            bool includeAutoFitGraphs = getGraphsAvailable && _includeAutoFitGraphs;

            // These exports go into the side container before FittingReportViewModel is resolved
            // from it below. They are this director as tone-sequence provider, self-check
            // adjustment hidden, and an inner side provider fixed to FeatureSupportedSide.
            container.ComposeExportedValue(this as IGenerateToneSequenceProvider);
            container.ComposeExportedValue("ShowSelfCheckAdjustment", false);
            container.ComposeExportedValue<ICurrentSideProvider>(
                "InnerSideProvider",
                new DummySideProvider { CurrentSide = FeatureSupportedSide });

            // The star-normal preset is the input source for both the AutoRealEar TCG graph and
            // the AutoFit gain graph.
            int centerPreset = PresetUtils.GetStarNormalPresetIndex(instrument.VirtualHearingAid);

            // Graph view models are created here, before any page is added. Each creation adds a
            // child container to _graphContainers.
            FittingGraphViewModel graphImageNoViewModel = null;
            if (includeAutoRealEarFullPrintableData)
            {
                graphImageNoViewModel = CreateFittingGraphViewModel(
                    side,
                    centerPreset.ToMecoModelInputSource(),
                    FittingGraphType.TCG);
            }

            FittingGraphViewModel autoFitGraphsViewModel = null;
            if (includeAutoFitGraphs)
            {
                autoFitGraphsViewModel = CreateFittingGraphViewModel(
                    side,
                    centerPreset.ToMecoModelInputSource(),
                    FittingGraphType.Gain);
            }

            List<FittingReportGraphViewModel> graphsViewModels = null;
            if (includeGraphs)
            {
                graphsViewModels = GetGraphViewModels(instrument, container);
            }

            // The same view model backs the main report page and, when enabled, the channel-values
            // page. It is activated and refreshed with the channel and streaming flags before
            // either page is added.
            var viewModel = container.GetExportedValue<FittingReportViewModel>();
            viewModel.IsActive = true;
            viewModel.RefreshFittingReportInstrument(_includeChannelSpecificValues, _includeStreaming);
            addReportPageViewModel(
                new ReportPageViewModel
                {
                    Content = new FittingReport(),
                    ContentViewModel = viewModel
                });

            if (_includeChannelSpecificValues)
            {
                addReportPageViewModel(
                    new ReportPageViewModel
                    {
                        Content = new ChannelSpecificValuesView(),
                        ContentViewModel = viewModel
                    });
            }

            if (includeGraphs)
            {
                // The graphs page gets the per-preset view models from GetGraphViewModels. Layout
                // happens here, off-screen, because the page is not yet shown.
                var graphsView = new FittingReportGraphsView();
                var graphsViewModel = new FittingReportGraphsViewModel(graphsViewModels, side);
                graphsView.DataContext = graphsViewModel;
                graphsViewModel.IsActive = true;
                // This update allows us to collect the graph line objects and their original colors
                graphsView.Measure(availableContentArea);
                graphsView.Arrange(new Rect(new Point(0, 0), availableContentArea));
                graphsView.UpdateLayout();
                // Called after UpdateLayout so the graph lines exist when LegendHelper gathers
                // them; Dispose later clears what was gathered.
                LegendHelper.UpdateUnloadedObjects();

                // We update the legends then to hand them to the legend control
                graphsView.UpdateLegend();

                addReportPageViewModel(
                    new ReportPageViewModel
                    {
                        Content = graphsView,
                        ContentViewModel = graphsViewModel
                    });
            }

            if (includeAutoRealEarGraphs)
            {
                // Shows the stored AutoRealEar graph and legend images from the paths found
                // earlier.
                addReportPageViewModel(
                    new ReportPageViewModel
                    {
                        Content = new FittingReportAutoRealEarGraphImageView(),
                        ContentViewModel = new FittingReportAutoRealEarGraphImageViewModel(
                            side,
                            imageFilePath,
                            legendFilePath)
                    });
            }

            if (includeAutoRealEarFullPrintableData)
            {
                // Combines the previous measurement with the TCG graph built for the star-normal
                // preset, and is laid out the same way as the graphs page.
                var graphImageView = new FittingReportFullPageGraphView();
                var graphsViewModel = new FittingReportAutoRealEarGraphViewModel(
                    realEarData,
                    graphImageNoViewModel,
                    side);
                graphImageView.DataContext = graphsViewModel;
                graphsViewModel.IsActive = true;
                // This update allows us to collect the graph line objects and their original colors
                graphImageView.Measure(availableContentArea);
                graphImageView.Arrange(new Rect(new Point(0, 0), availableContentArea));
                graphImageView.UpdateLayout();
                LegendHelper.UpdateUnloadedObjects();

                // We update the legends then to hand them to the legend control
                graphImageView.UpdateLegend();
                addReportPageViewModel(
                    new ReportPageViewModel
                    {
                        Content = graphImageView,
                        ContentViewModel = graphsViewModel
                    });
            }

            if (includeAutoFitGraphs)
            {
                // Wraps the gain graph built for the star-normal preset and uses the same
                // off-screen layout and legend steps as the other graph pages.
                var graphImageView = new FittingReportFullPageGraphView();
                var graphsViewModel = new FittingReportAutoFitGraphViewModel(autoFitGraphsViewModel, side);
                graphImageView.DataContext = graphsViewModel;
                graphsViewModel.IsActive = true;
                // This update allows us to collect the graph line objects and their original colors
                graphImageView.Measure(availableContentArea);
                graphImageView.Arrange(new Rect(new Point(0, 0), availableContentArea));
                graphImageView.UpdateLayout();
                LegendHelper.UpdateUnloadedObjects();

                // We update the legends then to hand them to the legend control
                graphImageView.UpdateLegend();
                addReportPageViewModel(
                    new ReportPageViewModel
                    {
                        Content = graphImageView,
                        ContentViewModel = graphsViewModel
                    });
            }
        }

        /// <summary>
        /// Create viewmodels for all fitting graphs and all streaming graphs.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="container">The container.</param>
        /// <returns>The viewmodels.</returns>
        private List<FittingReportGraphViewModel> GetGraphViewModels(
            IFittingInstrument instrument,
            CompositionContainer container)
        {
            // A missing hearing aid or container gives an empty list rather than an error.
            if (instrument.VirtualHearingAid == null || container == null)
            {
                return new List<FittingReportGraphViewModel>();
            }

            var graphViewModels = new List<FittingReportGraphViewModel>();

            // First add graphs for each fitting preset
            foreach (int presetNumber in
                instrument.VirtualHearingAid.PresetConfiguration.FittingPresets)
            {
                // Auto-streaming presets that are disabled are dropped entirely. Other disabled
                // presets still get a titled entry, with no gain text and no graph.
                bool autoStreamingPreset = PresetUtils.IsAutoStreamingPreset(
                    instrument.VirtualHearingAid, presetNumber);

                bool presetIsDisabled = !PresetUtils.IsPresetEnabled(
                    instrument.VirtualHearingAid, presetNumber);

                if (autoStreamingPreset && presetIsDisabled)
                {
                    continue;
                }

                string environmentName = PresetUtils.GetLocalizedCurrentEnvironmentName(
                    instrument.VirtualHearingAid, presetNumber);
                // Auto-streaming presets are titled by environment name alone. Others get the
                // translated preset label with a one-based number, so presetNumber 0 reads as
                // preset 1, followed by a dash and the environment name.
                // FormattableString.Invariant formats with the invariant culture.
                string currentEnvironmentText = autoStreamingPreset
                    ? environmentName
                    : FormattableString.Invariant($"{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_Preset)} {(presetNumber + 1).ToString()} - {environmentName}");

                if (presetIsDisabled)
                {
                    graphViewModels.Add(new FittingReportGraphViewModel(
                        currentEnvironmentText,
                        null,
                        null));
                    continue;
                }

                // Each enabled preset gets its own TCG graph in its own child container.
                FittingGraphViewModel presetGraphModel = CreateFittingGraphViewModel(
                    instrument.Side,
                    presetNumber.ToMecoModelInputSource(),
                    FittingGraphType.TCG);

                string gainText = null;
                // Dedicated music presets keep gainText null. Others show, as text, the acoustic
                // settings the modeling service reports for this preset using the instrument's
                // coupler and input stimulus.
                if (!PresetUtils.IsDedicatedMusicPreset(instrument.VirtualHearingAid, presetNumber))
                {
                    IModelAndTargetParameters parameters = instrument.ModelAndTargetParameters;
                    gainText =
                        instrument
                        .VirtualHearingAid
                        .GetComponent<PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.IModelingResponseService>()
                        .GetCurrentAcousticSettings(
                            presetNumber,
                            parameters.Coupler,
                            parameters.InputStimulus)
                        .ToString();
                }

                graphViewModels.Add(new FittingReportGraphViewModel(
                    currentEnvironmentText,
                    gainText,
                    presetGraphModel));
            }

            // Then add the streaming graph
            if (_includeStreaming &&
                instrument.GetMecoControls(MecoModelInputSource.Streaming) != null)
            {
                // The streaming graph goes last. It is added only when streaming is included and
                // GetMecoControls returns controls for the streaming source, and it has a
                // translated heading and no gain text.
                var streamingGraphViewModel = CreateFittingGraphViewModel(
                    instrument.Side,
                    MecoModelInputSource.Streaming,
                    FittingGraphType.TCG);
                graphViewModels.Add(new FittingReportGraphViewModel(
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_TCGHeadingStreaming),
                    null,
                    streamingGraphViewModel));
            }

            return graphViewModels;
        }

        /// <summary>
        /// CreateFittingGraphViewModel.
        /// </summary>
        /// <param name="side">side for the view model.</param>
        /// <param name="inputSource">input source for the view model.</param>
        /// <param name="fittingGraphType">fitting graph type.</param>
        /// <returns>new FittingGraphViewModel.</returns>
        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Dispose handled by CompositionContainer.")]
        private FittingGraphViewModel CreateFittingGraphViewModel(
            Side side,
            MecoModelInputSource inputSource,
            FittingGraphType fittingGraphType)
        {
            // Each graph gets a fresh child container, registered in _graphContainers straight
            // away so Dispose releases it even though this method returns only the view model.
            CompositionContainer container = Controller.CreateFittingChildContainer();

            _graphContainers.Add(container);
            // Side, fitting side and a report scope flag are exported before the view model is
            // resolved below, so its imports can draw on them.
            container.ComposeExportedValue(side);
            container.ComposeExportedValue(side.ToFittingSide());
            container.ComposeExportedValue(new ReportScopeProvider(true));

            // A memory index provider is exported only when the input source maps to a preset
            // index; otherwise no such export is added here.
            int? optionalPreset = inputSource.ToOptionalPresetIndex();
            if (optionalPreset != null)
            {
                container.ComposeExportedValue<ICurrentMemoryIndexProvider>(
                    new DummyCurrentMemoryIndexProvider
                    {
                        CurrentMemoryIndex = optionalPreset.Value,
                        IsForReports = true
                    });
            }

            // This is needed for music graph color definition acquisition
            container.ComposeExportedValue<IBinauralFittingDataProvider>(
                container.GetExportedValue<DummyBinauralFittingDataProvider>());

            container.ComposeExportedValue<IShowingMulticurve>(new DummyShowingMulticurve { ShowingMultiCurve = false });

            // The container's own visibility manager factory export is fetched and released. A
            // report-specific factory tied to this director's controller is then exported under
            // the same interface.
            Lazy<IVisibilityManagerFactory> visibilityManagerFactoryLazy =
                container.GetExport<IVisibilityManagerFactory>();
            container.ReleaseExport(visibilityManagerFactoryLazy);
            container.ComposeExportedValue<IVisibilityManagerFactory>(
                new FittingReportVisibilityManagerFactory() { FittingController = this.Controller });

            // Resolved after every export above is in place. It is then set to the requested input
            // source and a fixed graph type, with multi-adjustment music bars shown.
            var viewModel = container
                .GetExportedValue<FittingGraphViewModel>();
            viewModel.OverrideModelInputSource(inputSource);
            viewModel.CurrentGraphTypeProvider = new DummyCurrentGraphTypeProvider(fittingGraphType);
            viewModel.MusicBars.ShowMultiAdjustmentBars = true;

            // Only Gain graphs keep the acoustic-model-updated graph; TCG and every other type
            // have it cleared.
            if (fittingGraphType != FittingGraphType.Gain)
            {
                viewModel.AcousticModelUpdatedGraphViewModel = null;
            }

            return viewModel;
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1057:StringUriOverloadsCallSystemUriOverloads",
            MessageId = "System.Windows.Markup.XamlWriter.Save(System.Object)",
            Justification = "This method should only ever be used by developers.")]
        private static void SerializeViewModel(object data, string sampleDataFileName)
        {
            // Writes the object as XML with an XmlSerializer built for its runtime type, mapping
            // the prefixes below to their namespaces.
            var serializer = new System.Xml.Serialization.XmlSerializer(data.GetType());
            var ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            ns.Add(
                "data",
                "clr-namespace:ProFit.Application.FittingViews.Reports.FittingReport.Data;assembly=ProFit.App");
            ns.Add(
                "userControlsReportControl",
                "clr-namespace:ProFit.Application.FittingViews.UserControls.ReportControl;assembly=ProFit.App");
            ns.Add(
                "userControls",
                "clr-namespace:ProFit.Application.FittingViews.UserControls;assembly=ProFit.App");
            ns.Add(
                "xsi",
                "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add(
                "xsd",
                "http://www.w3.org/2001/XMLSchema");

            // The path is formed from the current directory, two levels up, then a SampleData
            // folder and the given file name; GetFullPath resolves the parent steps. StreamWriter
            // replaces any existing file there, and the using block closes it after serializing.
            using (var writer =
                       new StreamWriter(
                           Path.GetFullPath(Path.Combine(
                           Environment.CurrentDirectory,
                           ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar,
                           @"Source\Projects\ProFit.Application.FittingViews\Reports\SampleData" + Path.DirectorySeparatorChar,
                           sampleDataFileName))))
            {
                serializer.Serialize(writer, data, ns);
            }
        }

        /// <summary>
        /// Parts that resolve IGenerateToneSequenceProvider from a side container receive this
        /// director, and this member and the two setters below forward to the tone manager.
        /// </summary>
        public IFeatureCommandExecutor ToneSequenceGenerator
        {
            [SuppressMessage(
                "Microsoft.Design",
                "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
                Justification = "The caller is presenting GenerateToneSequenceManager off in the wild, don't have a better way to expose this, should go away eventually")]
            get
            {
                return GenerateToneSequenceManager.ToneSequenceGenerator;
            }
        }

        /// <summary>
        /// Passes the per-side setting straight to the tone manager; nothing is stored here.
        /// </summary>
        public void SetIndicatorGroupName(Side side, string indicatorGroupName)
        {
            GenerateToneSequenceManager.SetIndicatorGroupName(side, indicatorGroupName);
        }

        public void SetIsVoice(Side side, bool isVoice)
        {
            GenerateToneSequenceManager.SetIsVoice(side, isVoice);
        }

        /// <summary>
        /// Read from State on each access rather than cached, so it follows the state's current
        /// fitting data manager.
        /// </summary>
        private GenerateToneSequenceManager GenerateToneSequenceManager
        {
            get { return State.FittingDataManager.GenerateToneSequenceManager; }
        }
    }
#pragma warning restore CS1591
}
