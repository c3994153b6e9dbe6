/*
 * Produces the hearing loss simulator report. BuildReportData clears the page list, creates a
 * header from the common report data with the translated title, and adds one page. That page's
 * content view model is a new simulator view model synced with the counseling tools controller's
 * simulator view. PrintReport hands this director to a ReportPrinter with the given engine, and
 * each page's data context is its content view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProFit.Application.CounselingTools.HearingLossSimulator;
using ProFit.Application.CounselingTools.HearingLossSimulatorReport;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.Header;
using ProFit.Application.MVC;
using ProFit.Application.GlobalViews;
using ProFit.Application.Main.Commands.Menu;
using ProFit.Application.Main.Printing;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System.Windows;
using ProFit.Application.TechnicalToolbox;

namespace ProFit.Application.Main.Directors.Wpf
{
	public class HearingLossSimulatorReportDirector : Director, IReportDirector
	{
		public string Description
		{
			get {
				return "!Report";
			}
		}

		protected readonly ICounselingToolsController _controller;
		protected List<ReportPageViewModel> _pageViewModels;
		protected ReportHeaderViewModel _reportHeader;
		private ReportPrinter _printer = null;

		public HearingLossSimulatorReportDirector()
		{
			// The counseling tools controller is taken from the app controller once, at
			// construction.
			_controller = AppController.Instance.CounselingToolsController;
			_pageViewModels = new List<ReportPageViewModel>();
		}

		public string PageTitle
		{
			get
			{
				return UITranslator.GetString((ProFitStringEnums.ProFitStringKeys)1723457);
			}
		}

		public ReadOnlyCollection<ReportPageViewModel> PageViewModels
		{
			get { return _pageViewModels.AsReadOnly(); }
		}

		public ReportHeaderViewModel ReportHeaderViewModel
		{
			get { return _reportHeader; }
		}

		protected ReportPageViewModel GetPageViewModel()
		{
			// The third argument and HearingLossSimulatorViewInitializedForReport prepare this
			// view model for report use, and the live simulator view is then synced with it.
			HearingLossSimulatorViewModel hlsViewModel = new HearingLossSimulatorViewModel(_controller, _controller.AbstractModel, true);
			hlsViewModel.HearingLossSimulatorViewInitializedForReport();
			((_controller.GetHearingLossSimulatorView() as HearingLossSimulatorView)).SyncViewModelsForReporting(hlsViewModel);

			return new ReportPageViewModel()
			{
				Content = new HearingLossSimulatorReportView(),
				ContentViewModel = hlsViewModel,
			};
		}

		public bool PrintReport(IPrintEngine printEngine)
		{
			// A new printer is created on each call and kept in the field.
			_printer = new ReportPrinter(this, printEngine);
			return _printer.PrintReport();
		}

		public object GetDataContext(ReportPageViewModel reportPageViewModel)
		{
			return reportPageViewModel.ContentViewModel;
		}

		public CommonReportData GetCommonReportData()
		{
			var versionNumberProvider = VersionNumberProvider.Instance;
			// Passes null as the first argument and the header image provider as the image source
			// for the common report data.
			return FittingController.GetCommonReportData(null, versionNumberProvider, ReportHeaderWpfImageProvider.GetReportHeaderImage);
		}

		public void BeforePrinting(IEnumerable<ReportPageViewModel> viewModels)
		{
			//nothing needs to be handled here
		}

		public void BuildReportData(Size availableContentArea)
		{
			// Clearing first keeps repeated builds at a single page; the available content area is
			// not used.
			_pageViewModels.Clear();

			_reportHeader = new ReportHeaderViewModel(new CommonReportDataProvider(this.GetCommonReportData));
			_reportHeader.Title = this.PageTitle;

			_pageViewModels.Add(GetPageViewModel());
		}
	}
}
