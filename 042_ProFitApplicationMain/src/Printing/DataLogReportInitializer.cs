using ProFit.Application.FittingViews.Reports;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.MVC.Controllers;

namespace ProFit.Application.Main.Printing
{
	/// <summary>
	/// Provides the main entry point for the DataLog report initialization.
	/// </summary>
	public class DataLogReportInitializer : ReportInitializer
	{
	#region Fields

		private readonly DataLogReportOptions _options = null;

	#endregion Fields

	#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="DataLogReportInitializer"/> class.
		/// </summary>
		/// <param name="controller">The controller to generate the report for.</param>
		public DataLogReportInitializer(ProFitFittingController controller, DataLogReportOptions options)
		: base(controller)
		{
			_options = options;
		}

	#endregion Constructors

	#region Member Functions

		/// <summary>
		/// Prints the specified report
		/// </summary>
		/// <param name="printEngine"></param>
		/// <returns></returns>
		protected override bool PrintReport(IPrintEngine printEngine)
		{
		    // A null options object prints without gain adaptation data.
		    using (
		        var fittingReportDirector = new DataLogReportDirector (
		            Controller,
		            _options?.IncludeGainAdaptationData.IsChecked ?? false))
		    {
		        // The director is disposed once printing returns or throws.
		        return fittingReportDirector.PrintReport(printEngine);
		    }
		}

	#endregion Member Functions
	}
}
