/*
 * Writes the curves currently shown in the modeling view to CSV. Execute picks an instrument for a
 * side when any named curve view model has that side visible. GetNamedCurves then turns each
 * visible, non-empty side curve into a name-to-points entry. The custom subclass reads its
 * frequency list from configuration instead of taking it from the caller, and is only available
 * when that list parses.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using System;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
	public class ExportVisibleCurvesCommand : ICommand
	{
		/// <summary>
		/// Handed unchanged to the CSV export. It is protected so the custom subclass can fill it
		/// after the base constructor has stored null.
		/// </summary>
		protected int[] _frequenciesToExport;
		private readonly ModelingDataViewModel _viewModel;

		public ExportVisibleCurvesCommand( ModelingDataViewModel viewModel, int[] frequenciesToExport )
		{
			_viewModel = viewModel;
			_frequenciesToExport = frequenciesToExport;
		}

		public bool CanExecute( object parameter ) => true;

		public event EventHandler CanExecuteChanged;

		public void Execute( object parameter )
		{
			var namedViewModels = _viewModel.GetNamedViewModels().Values;

			// Determine sides to be exported
			IFittingInstrument leftInstrument = null;
			IFittingInstrument rightInstrument = null;

			// A view model whose side is unsupported reports null here, which counts as not
			// visible.
			if (namedViewModels.Any(vm => vm.IsLeftVisible ?? false))
			{
				leftInstrument = _viewModel.FittingModel.LeftFittingInstrument;
			}
			if (namedViewModels.Any(vm => vm.IsRightVisible ?? false))
			{
				rightInstrument = _viewModel.FittingModel.RightFittingInstrument;
			}

			// Side suffixes are only added when both sides export, so a single-side export keeps
			// the plain names.
			var isBinaural = leftInstrument != null && rightInstrument != null;
			var namedCurves = GetNamedCurves(namedViewModels, isBinaural);
			ExportToCSV.ExportCSV(leftInstrument, rightInstrument, namedCurves, _frequenciesToExport);
		}

		private static List<NamedCurve> GetNamedCurves( ICollection<CurveCalculationViewModel> viewModels, bool binaural )
		{
			var namedCurves = new List<NamedCurve>(viewModels.Count);

			foreach (var namedViewModel in viewModels)
			{
				var name = namedViewModel.Name;

				if (namedViewModel.IsLeftVisible ?? false)
				{
					var curve = namedViewModel.LeftCurve;
					if (curve.Symbols.Count > 0)
					{
						var curveName = name;
						if (binaural)
						{
							curveName = string.Concat(name, " (Left)");
						}
						// Each symbol's X is truncated to an int key and its Y becomes the value.
						// Two symbols whose X truncates to the same int make ToDictionary throw.
						namedCurves.Add(new NamedCurve(curveName, curve.Symbols.Cast<Zenrovio.Graphing.GraphPrimitives.Symbol>().ToDictionary(s => (int)s.X, s => (double)s.Y)));
					}
				}
				if (namedViewModel.IsRightVisible ?? false)
				{
					var curve = namedViewModel.RightCurve;
					if (curve.Symbols.Count > 0)
					{
						var curveName = name;
						if (binaural)
						{
							curveName = string.Concat(name, " (Right)");
						}
						namedCurves.Add(new NamedCurve(curveName, curve.Symbols.Cast<Zenrovio.Graphing.GraphPrimitives.Symbol>().ToDictionary(s => (int)s.X, s => (double)s.Y)));
					}
				}
			}

			return namedCurves;
		}
	}

	public class ExportVisibleCurvesCustomCommand : ExportVisibleCurvesCommand
	{
		private const string CONFIG_KEY = "TechnicalToolboxCustomExportFrequencies";
		public bool IsAvailable => _frequenciesToExport != null;

		public ExportVisibleCurvesCustomCommand( ModelingDataViewModel viewModel ) : base( viewModel, null )
		{
			// Example: "500, 1000;250 1000" splits into four tokens, keeps 500, 1000 and 250 once
			// each, and sorts them to 250, 500, 1000.
			string frequenciesConfiguration = Framework.Configuration.AppConfigSettings.GetAppSettingFromAnywhere(CONFIG_KEY);

			if( !string.IsNullOrWhiteSpace(frequenciesConfiguration))
			{
				var tokens = frequenciesConfiguration.Split(new[] { ',', ';', '\t', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

				var frequencies = new List<int>();

				foreach( var token in tokens )
				{
					// A single unparsable token leaves the frequencies null, so IsAvailable stays
					// false. An empty or blank setting does the same.
					if( !int.TryParse( token, out var value ) )
					{

						//Invalid value - cancel processing
						return;
					}
					if( !frequencies.Contains( value ) )
					{
						frequencies.Add( value );
					}
				}
				frequencies.Sort();
				_frequenciesToExport = frequencies.ToArray();
			}
		}
	}
}
