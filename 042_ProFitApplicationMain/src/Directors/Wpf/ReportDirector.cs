/*
 * Base for printable reports. The constructor creates one child composition container per ear and
 * exports that ear's FittingSide and Side values into it, so side-specific parts resolve for that
 * ear. BuildReportData rebuilds the page list: it resolves and lays out the header, subtracts the
 * header's height from the available area and asks the subclass for pages that fit the remaining
 * space. PrintReport then hands this director to a ReportPrinter, and Dispose disposes both
 * containers after the base.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.Header;
using ProFit.Application.Main.Printing;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main.Directors.Wpf
{
    public abstract class ReportDirector : FittingDirector, IReportDirector
    {
        protected List<ReportPageViewModel> _pageViewModels;
        protected ReportHeaderViewModel _reportHeader;

        private ReportPrinter _printer;
        public abstract string PageTitle { get; }
        /// <summary>
        /// Subclasses receive the right container first, then the left, plus the area left below
        /// the header.
        /// </summary>
        protected abstract IEnumerable<ReportPageViewModel> GetPageViewModels(CompositionContainer rightSideContainer, CompositionContainer leftSideContainer, Size availableContentArea);

        private readonly Pair<CompositionContainer> _containersPerSide = new Pair<CompositionContainer>();

        protected ReportDirector(ProFitFittingController controller) :
            base(controller)
        {
            _pageViewModels = new List<ReportPageViewModel>();            

            _containersPerSide.Left = this.Controller.CreateFittingChildContainer();
            // Both side types are exported so imports of either type resolve in this container.
            AttributedModelServices.ComposeExportedValue(_containersPerSide.Left, FittingSide.Left);
            AttributedModelServices.ComposeExportedValue(_containersPerSide.Left, PRINOZO.Common.ComponentFramework.Data.Side.Left);

            _containersPerSide.Right = this.Controller.CreateFittingChildContainer();
            AttributedModelServices.ComposeExportedValue(_containersPerSide.Right, FittingSide.Right);
            AttributedModelServices.ComposeExportedValue(_containersPerSide.Right, PRINOZO.Common.ComponentFramework.Data.Side.Right);
        }

        /// <summary>
        /// Placeholder description; subclasses override it.
        /// </summary>
        public virtual string Description { get { return "!Report"; } }

        public System.Collections.ObjectModel.ReadOnlyCollection<ReportPageViewModel> PageViewModels 
        {
            // A read-only wrapper over the live list, so it reflects later rebuilds.
            get { return _pageViewModels.AsReadOnly(); }
        }

        public ReportHeaderViewModel ReportHeaderViewModel
        {
            get { return _reportHeader; }
        }

        public bool PrintReport(IPrintEngine printEngine)
        {
            _printer = new ReportPrinter(this, printEngine);
            return _printer.PrintReport();
        }

        public void BuildReportData(Size availableContentArea)
        {
            _pageViewModels.Clear();

            // The current side is read from the left container's provider; when it includes Right,
            // for example in a binaural fitting, the header comes from the right container,
            // otherwise from the left.
            CompositionContainer container = this._containersPerSide.Left.GetExportedValue<ICurrentSideProvider>().CurrentSide.IsSideIncluded(FittingSide.Right) ?
                this._containersPerSide.Right :
                this._containersPerSide.Left;

            _reportHeader = container.GetExportedValue<ReportHeaderViewModel>();
            _reportHeader.Title = PageTitle;
            ReportHeaderView headerView = new ReportHeaderView { DataContext = _reportHeader };
            // Measuring with unbounded size and then arranging in the full area gives the header
            // its ActualHeight; for example, an 800 by 1000 area with a 150-high header leaves 800
            // by 850 for pages.
            headerView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            headerView.Arrange(new Rect(0, 0, availableContentArea.Width, availableContentArea.Height));

            // If the header were taller than the area, the height would be negative and the Size
            // constructor would throw.
            Size contentArea = new Size(availableContentArea.Width, availableContentArea.Height - headerView.ActualHeight);
            _pageViewModels.AddRange(GetPageViewModels(this._containersPerSide.Right, this._containersPerSide.Left,
                contentArea));
        }

        /// <summary>
        /// By default a page binds to its content view model.
        /// </summary>
        public virtual object GetDataContext(ReportPageViewModel reportPageViewModel)
        {
            return reportPageViewModel.ContentViewModel;
        }

        public virtual void BeforePrinting(IEnumerable<ReportPageViewModel> viewModels)
        {
        }

        public override void Dispose()
        {
            base.Dispose();

            foreach (CompositionContainer container in this._containersPerSide)
            {
                container.Dispose();
            }
        }
    }
}
