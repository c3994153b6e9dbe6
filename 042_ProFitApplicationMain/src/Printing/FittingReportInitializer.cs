using ProFit.Application.FittingViews.Reports;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.MVC.Controllers;

namespace ProFit.Application.Main.Printing
{
	/// <summary>
	/// Provides the main entry point for the Fitting report initialization.
	/// </summary>
	public class FittingReportInitializer : ReportInitializer
	{
	#region Fields

		private readonly FittingReportOptions _options = null;

	#endregion Fields

	#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="FittingReportInitializer"/> class.
		/// </summary>
		/// <param name="controller">The controller to generate the report for.</param>
		public FittingReportInitializer(ProFitFittingController controller, FittingReportOptions options)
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
			// Every include choice that is unset counts as unchecked.
			using (
			    var fittingReportDirector = new FittingReportDirector(
			        Controller,
			        _options.IncludeGraphsOption?.IsChecked ?? false,
			        _options.IncludeNumericOption?.IsChecked ?? false,
			        _options.IncludeStreamingOption?.IsChecked ?? false,
			        _options.IncludeSessionNotesOption?.IsChecked ?? false,
			        _options.IncludeAutoRemOption?.IsChecked ?? false,
			        _options.IncludeAutoFitOption?.IsChecked ?? false))
		    {
		        try
		        {
		            return fittingReportDirector.PrintReport(printEngine);
		        }
		        finally
		        {
		            // Hidden even when printing throws, before the using block disposes the
		            // director.
		            fittingReportDirector.HideCompletely();
		        }
			}
		}

	#endregion Member Functions
	}
}
