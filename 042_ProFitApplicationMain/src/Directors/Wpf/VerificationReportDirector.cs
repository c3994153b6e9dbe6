/*
 * Builds the verification report with one page for each supported side, not counting the CROS
 * transmitter side. Each page gets a view model resolved from that side's container, with a side
 * provider and the primary in-situ audiogram. Pages whose view model has no captures are dropped,
 * so the list can be empty.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.VerificationReport;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf {
	public class VerificationReportDirector : ReportDirector {
		public VerificationReportDirector(ProFitFittingController controller) : base(controller) {
		}

		public override string PageTitle => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.InSituVerificationReportHasAudiogram);

		protected override IEnumerable<ReportPageViewModel> GetPageViewModels(CompositionContainer rightSideContainer,
				CompositionContainer leftSideContainer, Size availableContentArea) {
			var supportedSide = Controller.Model.SupportedSide.RemoveSide(Controller.Model.CrosTransmitterSide);
			var pages = new List<ReportPageViewModel>();
			foreach (var iterSide in supportedSide.GetSingleSideIterator()) {
				// Each page is given the combined supported side, not the single iterated side;
				// only the container differs per side.
				var page = GetPageViewModel(iterSide == FittingSide.Right ? rightSideContainer : leftSideContainer, supportedSide);
				// Pages without captures are left out.
				if ((page.ContentViewModel as VerificationReportViewModel).HasCaptures) {
					pages.Add(page);
				}
			}

			return pages;
		}

		private ReportPageViewModel GetPageViewModel(CompositionContainer container, FittingSide supportedSide) {
			// Composed before the view model is resolved, so it can take this side provider.
			AttributedModelServices.ComposeExportedValue<ICurrentSideProvider>(container, "InnerSideProvider", new DummySideProvider { CurrentSide = supportedSide });
			VerificationReportViewModel viewModel = container.GetExportedValue<VerificationReportViewModel>();
			// Null when the data manager or its audiogram manager is missing.
			viewModel.Audiogram = Controller.FittingModel.FittingDataManager?.InSituAudiogramManager?.PrimaryInSituAudiogram;
			viewModel.IsActive = true;

			return new ReportPageViewModel {
					Content = new VerificationReportView(),
					ContentViewModel = viewModel
			};
		}
	}
}
