/*
 * Renders fitting graphs and their legends off screen as bitmaps for a report. GetGraphImage
 * creates a child composition container for each call. GetGraphView registers report-specific
 * services into that container, resolves a graph view model and wraps it in a fixed-size graph
 * control, which CreateGraphImage lays out and renders at 300 DPI before the container is
 * disposed. Each rendered graph is kept in a list for its side. GetGraphLegend later merges the
 * legend items of every graph kept for a side into one rendered legend, so legends are meant to be
 * requested after the graphs for that side.
 */
using System.Windows;
using System.Windows.Media;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using System;

namespace ProFit.Application.Main
{
    public class FittingReportWpfGraphView : AbstractFittingView, IGraphImageProvider
    {
        /// <summary>
        /// Width and height, in WPF units, of every report graph control, used both when the
        /// control is built and when it is laid out.
        /// </summary>
        private const int GraphDimension = 240;
        /// <summary>
        /// Resolution passed to BuildRenderTargetBitmapOfControl for both graph and legend bitmaps.
        /// </summary>
        private const double Dpi = 300;

        private const int LegendWidth = 650;
        private const int LegendHeight = 150;

        private FittingReportGraph _graphView;
        private FittingGraphViewModel _graphViewModel;

        private CompositionContainer _container;

        /// <summary>
        /// Graphs rendered so far, kept per side and never cleared in this class, so a legend
        /// covers every graph drawn for that side over the object's lifetime.
        /// </summary>
        private readonly List<FittingReportGraph> _rightGraphsList = new List<FittingReportGraph>();
        private readonly List<FittingReportGraph> _leftGraphsList = new List<FittingReportGraph>();
        public FittingReportWpfGraphView(ProFitFittingController controller) :
            base(controller, ProFit.Application.MVC.FittingViewType.FittingGraph) { }

        public ImageSource GetGraphImage(Size size, FittingSide side, MecoModelInputSource inputSource)
        {
            // Returns null when the model's supported side excludes the requested side or the
            // controller is not a ProFitFittingController; otherwise a fresh child container is
            // used for this one render.
            if (Model.SupportedSide.IsSideIncluded(side ) && Controller is ProFitFittingController controller)
            {
                _container = controller.CreateFittingChildContainer();

                var imageSource = CreateGraphImage(side, inputSource);

                // Disposing right after rendering means each call starts from a new container, so
                // the exports composed in GetGraphView do not carry over to the next graph.
                _container.Dispose();

                return imageSource;
            }
            return null;
        }

        public ImageSource GetGraphLegend(Size size, FittingSide side)
        {
            // _graphView is set only by CreateGraphImage, so no legend is produced until at least
            // one graph has been rendered.
            if (_graphView != null)
            {
                var legend = new ReportLegend();

                LegendHelper.UpdateUnloadedObjects();
                // GetLegendItems supplies deduplicated items sorted by SortOrder, which are then
                // grouped and ordered for display.
                legend.LegendItems = new ObservableCollection<LegendItemGroup>(GetLegendItems(side).GroupAndOrderLegendItems());

                legend.Width = LegendWidth;
                legend.Height = LegendHeight;
                var sizeToRebuild = new Size(LegendWidth, LegendHeight);


                // The legend is never shown in a window, so Measure, Arrange and UpdateLayout are
                // called by hand to give it a real size before it is rendered.
                legend.Measure(sizeToRebuild);
                legend.Arrange(new Rect(new Point(), sizeToRebuild));
                legend.UpdateLayout();
                
                return legend.BuildRenderTargetBitmapOfControl(Dpi);
            }
            return null;
        }

        public override bool SupportsFeature(FittingFeatures feature)
        {
            return true;
        }

        public override bool IsViewType(object type)
        {
            return type is FittingViewType && (FittingViewType)type == FittingViewType.FittingGraph;
        }

        private ObservableCollection<LegendItemWrapper> GetLegendItems(FittingSide side)
        {
            var legendCollection = new List<LegendItemWrapper>();

            // Any side other than Right uses the left list.
            var graphList = side == FittingSide.Right ? _rightGraphsList : _leftGraphsList;

            foreach (var noteLablingGraph in graphList)
            {
                legendCollection.AddRange(noteLablingGraph.LegendItems);
            }

            // Distinct relies on LegendItemWrapper equality to drop items repeated across graphs,
            // and SortOrder then fixes the final order.
            return new ObservableCollection<LegendItemWrapper>(legendCollection.Distinct().OrderBy(li => li.SortOrder));
        }

        private ImageSource CreateGraphImage(FittingSide side, MecoModelInputSource inputSource)
        {
            _graphView = GetGraphView(side, inputSource);

            if (side == FittingSide.Right)
                _rightGraphsList.Add(_graphView);
            else
                _leftGraphsList.Add(_graphView);

            // The control is never hosted in a window, so layout is forced here, before the curves
            // are centered and the bitmap is taken.
            ForceGraphViewToLayout(_graphView);

            (_graphView.DataContext as FittingGraphViewModel).VerticalAxisRange.CenterCurves.Execute(null);

            var renderedView = _graphView.BuildRenderTargetBitmapOfControl(Dpi);
            // The view model is deactivated once the bitmap exists, pairing with the IsActive =
            // true set in GetGraphView.
            _graphViewModel.IsActive = false;
            return renderedView;
        }
        private static void ForceGraphViewToLayout(FittingReportGraph graphView)
        {
            var size = new Size(GraphDimension, GraphDimension);
            graphView.Measure(size);
            graphView.Arrange(new Rect(new Point(), size));
            graphView.UpdateLayout();
        }

        private FittingReportGraph GetGraphView(FittingSide side, MecoModelInputSource inputSource)
        {
            // Both the side value and its ToSide conversion are exported, so parts that import
            // either type receive the requested side.
            _container.ComposeExportedValue(side.ToSide());
            _container.ComposeExportedValue(side);
            var index = inputSource.ToOptionalPresetIndex();
            // A memory index is registered only when the input source maps to one; the dummy
            // provider carries that index and is flagged as being for reports.
            if (index != null)
                _container.ComposeExportedValue<FittingViews.ICurrentMemoryIndexProvider>(new DummyCurrentMemoryIndexProvider() { CurrentMemoryIndex = index.Value, IsForReports = true });
            _container.ComposeExportedValue<FittingViews.IBinauralFittingDataProvider> (_container.GetExportedValue<DummyBinauralFittingDataProvider>());
            _container.ComposeExportedValue<FittingViews.IShowingMulticurve>(new ShowingMulticurveOverride());

            // The default visibility manager factory export is released and replaced with a
            // report-specific factory bound to this view's controller.
            var vmFactory = _container.GetExport<FittingViews.IVisibilityManagerFactory>();
            _container.ReleaseExport<FittingViews.IVisibilityManagerFactory>(vmFactory);
            _container.ComposeExportedValue<FittingViews.IVisibilityManagerFactory>(new ProFit.Application.Main.FittingViewsServices.FittingReportVisibilityManagerFactory() { FittingController = Controller as ProFitFittingController });

            // The view model is resolved only after all overrides are registered, so it is
            // composed with them.
            _graphViewModel = _container.GetExportedValue<FittingGraphViewModel>();
            _graphViewModel.OverrideModelInputSource(inputSource);
            _graphViewModel.CurrentGraphTypeProvider = new DummyCurrentGraphTypeProvider();
            _graphViewModel.MusicBars.ShowMultiAdjustmentBars = true;
            _graphViewModel.IsActive = true;

            _graphView = new FittingReportGraph
            {
                Width = GraphDimension,
                Height = GraphDimension,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                DataContext = _graphViewModel
            };
            return _graphView;
        }

        /// <summary>
        /// Always reports multicurve display as off; its change event is declared but never raised,
        /// since the value cannot change.
        /// </summary>
        private class ShowingMulticurveOverride : FittingViews.IShowingMulticurve
        {
            public bool ShowingMultiCurve => false;

            public event EventHandler ShowingMultiCurveChanged;
        }
    }
}
