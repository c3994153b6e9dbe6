/*
 * Clears curve selection across the whole modeling view by running each curve calculation's own
 * deselect command with the same parameter, in the order CurveCalculations yields them.
 */
using System;
using System.Windows.Input;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
	public class DeselectAllCurvesCommand : ICommand
	{
		private readonly ModelingDataViewModel _viewModel;

		public DeselectAllCurvesCommand( ModelingDataViewModel viewModel )
		{
			_viewModel = viewModel;
		}

		public bool CanExecute( object parameter ) => true;

		public event EventHandler CanExecuteChanged;

		public void Execute( object parameter )
		{
			foreach(var curveCalculationViewModel in _viewModel.CurveCalculations)
			{
				curveCalculationViewModel.DeselectAllCommand.Execute(parameter);
			}
		}
	}
}
