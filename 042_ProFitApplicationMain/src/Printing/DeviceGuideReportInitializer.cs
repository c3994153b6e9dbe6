/*
 * Prints a device guide report by building a DeviceGuideReportDirector from the fitting controller
 * and the chosen report options, then handing it the print engine. Each include flag comes from
 * one option's IsChecked value and counts as false when that option or its value is null. The
 * target audience and locale come from the selected language choice, or from the current
 * translation context when no language option is given. The director is disposed once printing
 * returns.
 */
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.Main.Managers;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Components;

using System.Windows;
using System.Drawing.Printing;
using System.Windows.Controls;

using PdfSharp.Drawing;
using PdfSharp.Pdf;

using ProFit.Application.FittingViews.CustomPrintDialog;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Printing
{
	/// <summary>
	/// Provides the main entry point for the DeviceGuide report initialization.
	/// </summary>
	public class DeviceGuideReportInitializer : ReportInitializer
	{
	#region Fields

		/// <summary>
		/// Set once by the constructor and read only in PrintReport.
		/// </summary>
		private readonly DeviceGuideReportOptions _options = null;

	#endregion Fields

	#region Constructors

		/// <summary>
		/// Creates a new instance of the <see cref="DeviceGuideReportInitializer"/> class.
		/// </summary>
		/// <param name="controller">The controller to generate the report for.</param>
		public DeviceGuideReportInitializer(ProFitFittingController controller, DeviceGuideReportOptions options)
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
			// Each nested option is null-checked, but _options itself is dereferenced directly, so
			// it must be non-null here. Audience and locale both come from the same SelectedChoice
			// key, so they always stay a matching pair.
			using ( DeviceGuideReportDirector deviceGuideReportDirector = new DeviceGuideReportDirector (
			    Controller,
			    _options.IncludeSmartphoneCompatibility?.IsChecked ?? false,
			    _options.IncludeTips?.IsChecked ?? false,
			    _options.IncludeStarLink2Remote?.IsChecked ?? false,
			    _options.IncludeTVStreamer?.IsChecked ?? false,
			    _options.IncludeMFA?.IsChecked ?? false,
			    _options.IncludeMiniRemote?.IsChecked ?? false,
			    _options.IncludeTableMic?.IsChecked ?? false,
			    _options.LanguageOption != null ? _options.LanguageOption.SelectedChoice.Key.TargetAudience : TranslationContext.CurrentTargetAudience,
			    _options.LanguageOption != null ? _options.LanguageOption.SelectedChoice.Key.Locale : TranslationContext.CurrentLocale))
			{
			    // Returns the director's own result unchanged; the using block disposes the
			    // director even if printing throws.
			    return deviceGuideReportDirector.PrintReport(printEngine);
			}
		}

	#endregion Member Functions
	}
}
