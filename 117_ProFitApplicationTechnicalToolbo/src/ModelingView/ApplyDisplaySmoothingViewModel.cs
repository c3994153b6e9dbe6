/*
 * Binds the display smoothing flag of the left and right fitting instruments to a checkbox that
 * can be set per side or for both sides. A side counts as supported only when the fitting model
 * reports it valid. Binaural changes run inside one event transaction from the fitting data
 * manager.
 */
using ProFit.Application.MVC;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
	public class ApplyDisplaySmoothingViewModel : BinauralCheckBoxViewModel
	{
		private readonly FittingModel _fittingModel;

		public ApplyDisplaySmoothingViewModel( FittingModel fittingModel )
		{
			Name = "Use Display Smoothing";
			_fittingModel = fittingModel;
			IsLeftSupported = _fittingModel.IsSideValid(PRINOZO.Common.ComponentFramework.Data.Side.Left, false);
			IsRightSupported = _fittingModel.IsSideValid(PRINOZO.Common.ComponentFramework.Data.Side.Right, false);
		}
		protected override bool LeftState
		{
			get => _fittingModel.LeftFittingInstrument.UseDisplaySmoothing;
			set
			{
				_fittingModel.LeftFittingInstrument.UseDisplaySmoothing = value;
				// A null property name tells bound views that every property changed, so the side
				// and binaural checkbox values are all read again.
				OnPropertyChanged(null);
			}
		}

		protected override bool RightState
		{
			get => _fittingModel.RightFittingInstrument.UseDisplaySmoothing;
			set
			{
				_fittingModel.RightFittingInstrument.UseDisplaySmoothing = value;
				OnPropertyChanged(null);
			}
		}

		protected override void SetBinauralState( bool value )
		{
			// Both side setters run before the transaction is disposed.
			using (_fittingModel.FittingDataManager.CreateBinauralEventTransaction())
			{
				base.SetBinauralState(value);
			}
		}
	}
}
