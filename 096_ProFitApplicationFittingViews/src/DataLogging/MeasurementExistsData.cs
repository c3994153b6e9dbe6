/*
 * Exposes whether a measurement exists and a command that clears it. The command wraps the
 * supplied delegates and ignores its parameter.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  using System;
  using System.Windows.Input;
  using Zenrovio.Shared.Framework.MVVM;

  public class MeasurementExistsData : BaseNotifyPropertyChanged
  {
    public MeasurementExistsData(bool measurementExists, Action clearMeasurement, Func<bool> canClearMeasurement)
    {
      this.MeasurementExists = measurementExists;
      // The lambdas call the delegates only when the command runs or is queried, so the current
      // state is read at that moment.
      this.ClearMeasurementCommand = new DelegateCommand((param) => clearMeasurement(), (param) => canClearMeasurement());
    }

    public bool MeasurementExists
    {
      get;
    }

    public ICommand ClearMeasurementCommand
    {
      get;
    }
  }
}
