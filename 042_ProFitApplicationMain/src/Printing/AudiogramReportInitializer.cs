using ProFit.Application.Main.Directors.Wpf;

namespace ProFit.Application.Main.Printing
{
	/// <summary>
	/// Provides the main entry point for the Audiogram report initialization.
	/// </summary>
	public class AudiogramReportInitializer : ReportInitializer
	{
	#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="AudiogramReportInitializer"/> class.
		/// </summary>
		/// <param name="controller">The controller to generate the reportfor.</param>
		public AudiogramReportInitializer(ProFitFittingController controller)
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
			// Unlike the other reports, this director takes no controller or options.
			AudiogramReportDirector reportDirector = new AudiogramReportDirector();
			return reportDirector.PrintReport(printEngine);
		}

	#endregion Member Functions
	}
}
