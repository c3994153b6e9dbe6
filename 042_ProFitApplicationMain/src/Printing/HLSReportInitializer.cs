using ProFit.Application.Main.Directors.Wpf;

namespace ProFit.Application.Main.Printing
{
	/// <summary>
	/// Provides the main entry point for the Hearing Loss Simulator report initialization.
	/// </summary>
	public class HLSReportInitializer : ReportInitializer
	{
	#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="HLSReportInitializer"/> class.
		/// </summary>
		/// <param name="controller">The controller that provides the data.</param>
		public HLSReportInitializer(ProFitFittingController controller)
		: base(controller)
		{ }

	#endregion Constructors

	#region Member Functions

		/// <summary>
		/// Prints the generated report with the specified print engine
		/// </summary>
		/// <param name="printEngine"></param>
		/// <returns></returns>
		protected override bool PrintReport(IPrintEngine printEngine)
		{
			// Takes no controller, so the report is built from the director's own data.
			HearingLossSimulatorReportDirector reportDirector = new HearingLossSimulatorReportDirector();
			return reportDirector.PrintReport(printEngine);
		}

	#endregion Member Functions
	}
}
