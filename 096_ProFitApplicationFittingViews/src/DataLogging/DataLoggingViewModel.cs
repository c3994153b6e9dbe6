/*
 * Data-logging view models pair a left and a right measurement of type T. Each measurement is
 * turned into display text by an optional formatter, with ToString as the fallback. Setting the
 * current fitting side updates which side's measurement is marked active. A separate view model
 * merges the two per-side clear commands into one command and shows a label plus whether either
 * side has a measurement. A partial user control builds its markup in its constructor.
 */
using ProFit.Application.FittingViews.Memories;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DataLogging
{
    public class DataLoggingMeasuredObjectMapping<T> : BaseNotifyPropertyChanged, ISideSwitchingSupport
        where T : class
    {

        private readonly SideHelper _CurrentSide = new SideHelper();

        /// <summary>
        /// Each side's text is null when its measurement is null. Otherwise it is the formatter's
        /// result, or ToString when there is no formatter or the formatter returns null. For
        /// example, a null left and a present right give null text on the left only.
        /// </summary>
        public DataLoggingMeasuredObjectMapping(T leftMeasurement, T rightMeasurement, IMeasurementFormatter<T> formatter = null)
        {
            Formatter = formatter;
            LeftMeasurement = new DataLoggingMeasurement<T>(FittingSide.Left, leftMeasurement, leftMeasurement != null ? Formatter?.FormatMeasurement(leftMeasurement) ?? leftMeasurement.ToString() : null);
            RightMeasurement = new DataLoggingMeasurement<T>(FittingSide.Right, rightMeasurement, rightMeasurement != null ? Formatter?.FormatMeasurement(rightMeasurement) ?? rightMeasurement.ToString() : null);

        }

        public DataLoggingMeasurement<T> LeftMeasurement { get; protected set; }
        public DataLoggingMeasurement<T> RightMeasurement { get; protected set; }

        private IMeasurementFormatter<T> Formatter { get; set; }

        /// <summary>
        /// True when at least one side reports itself available.
        /// </summary>
        public virtual bool IsAvailable => LeftMeasurement.IsAvailable || RightMeasurement.IsAvailable;

        public FittingSide CurrentSide
        {
            get { return _CurrentSide.Side; }
            set
            {
                // Only a real change does any work. The setter recomputes IsActive on both sides
                // through SideHelper.IsSideIncluded and then raises the notification, so listeners
                // see sides that are already updated.
                if (_CurrentSide.Side != value)
                {
                    _CurrentSide.Side = value;
                    LeftMeasurement.IsActive = _CurrentSide.IsSideIncluded(LeftMeasurement.Side);
                    RightMeasurement.IsActive = _CurrentSide.IsSideIncluded(RightMeasurement.Side);
                    OnPropertyChanged("CurrentSide");
                }
            }
        }

        /// <summary>
        /// Updates the existing measurement objects rather than replacing them, so bindings to
        /// LeftMeasurement and RightMeasurement keep their instances. The text rule is the same as
        /// in the constructor.
        /// </summary>
        internal void RefreshMeasurements(T leftMeasurement, T rightMeasurement)
        {
            LeftMeasurement.Update(leftMeasurement, leftMeasurement != null ? Formatter?.FormatMeasurement(leftMeasurement) ?? leftMeasurement.ToString() : null);
            RightMeasurement.Update(rightMeasurement, rightMeasurement != null ? Formatter?.FormatMeasurement(rightMeasurement) ?? rightMeasurement.ToString() : null);
        }
    }

    public class FallEmergencyDataViewModel : BaseNotifyPropertyChanged
    {
        public FallEmergencyDataViewModel(string label, MeasurementExistsData leftData, MeasurementExistsData rightData)
        {
            Label = label;
            _leftData = leftData;
            _rightData = rightData;
            // A null side counts as false, so a null left with an existing right measurement gives
            // true.
            MeasurementExists = (_leftData?.MeasurementExists ?? false) || (_rightData?.MeasurementExists ?? false);

            ClearMeasurementCommand = new DelegateCommand(ExecuteClearCommand, CanExecuteClearCommand);
        }

        private readonly MeasurementExistsData _leftData;
        private readonly MeasurementExistsData _rightData;

        private string _label;
        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        private bool _measurementExists;
        public bool MeasurementExists
        {
            get { return _measurementExists; }
            set { SetProperty(ref _measurementExists, value); }
        }

        public ICommand ClearMeasurementCommand { get; }
        
        /// <summary>
        /// Forwards the parameter to each side's clear command and skips any null side.
        /// </summary>
        public void ExecuteClearCommand(object parameter)
        {
            _leftData?.ClearMeasurementCommand.Execute(parameter);
            _rightData?.ClearMeasurementCommand.Execute(parameter);
        }
        public bool CanExecuteClearCommand(object parameter)
        {
            // Enabled when either side's command can execute. A null side counts as false.
            return (_leftData?.ClearMeasurementCommand.CanExecute(parameter) ?? false) || (_rightData?.ClearMeasurementCommand.CanExecute(parameter) ?? false);
        }

    }

    public partial class DataLoggingView : System.Windows.Controls.UserControl
    {
        

        public DataLoggingView()
        {

            // Loads the control's markup-defined content.
            InitializeComponent();
        }

        private void recommendationsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {


        }
    }
}
