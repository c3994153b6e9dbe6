namespace ProFit.Application.FittingViews.RealTime {
    using Zenrovio.Shared.Framework.MVVM;
    using Zenrovio.Shared.Controls.WPF;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Controls;
    using ProFit.Application.FittingLogicCore.RealTime;

    /// <summary>
    /// Represents information about a data type.
    /// </summary>
    public class DataTypeInfo : PropertyChangedViewModel {
        /// <summary>
        /// The views menu view model.
        /// </summary>
        private readonly ViewsMenuViewModel _viewmodel;

        /// <summary>
        /// Backing field for <see cref="Name"/>.
        /// </summary>
        private string _name;

        /// <summary>
        /// Initializes an instance of the <see cref="DataTypeInfo"/> class.
        /// </summary>
        /// <param name="name">The data type name.</param>
        /// <param name="dataType">The data type.</param>
        /// <param name="vm">The views menu view model.</param>
        public DataTypeInfo(string name, RealTimeDataType dataType, ViewsMenuViewModel vm) {
            Name = name;
            DataType = dataType;
            _viewmodel = vm;
        }

        /// <summary>
        /// Gets or sets the data type name.
        /// </summary>
        public string Name {
            get {
                return _name;
            }
            set {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Gets the data type.
        /// </summary>
        public RealTimeDataType DataType { get; }

        /// <summary>
        /// Gets a command that toggles the selected state to be checked.
        /// </summary>
        public ICommand ClickCommand {
            get {
                // A new command is created on every read, unlike DisplayStyleInfo, which caches
                // its command. It has no can-execute test, and it ignores the click when no
                // capture manager is available, as IsChecked does.
                return new DelegateCommand(
                    param => {
                        var captureManager = _viewmodel.RealTimeProvider.CaptureManager_GetCaptureManager();
                        if (captureManager is null) {
                            return;
                        }
                        captureManager.DataCaptureMode = DataType;
                    }
                );
            }
        }

        /// <summary>
        /// Gets a value indicating whether the item is checked.
        /// </summary>
        public bool IsChecked {
            get {
                // A missing capture manager shows as unchecked rather than failing.
                var captureManager = _viewmodel.RealTimeProvider.CaptureManager_GetCaptureManager();
                if (captureManager is null) {
                    return false;
                }
                return captureManager.DataCaptureMode == DataType;
            }
        }

        /// <summary>
        /// Updates the checked state of the data type item.
        /// </summary>
        public void UpdateCheckedState() {
            // IsChecked is computed from the capture manager, so the owner must call this after
            // DataCaptureMode changes for the menu tick to move.
            OnPropertyChanged("IsChecked");
        }
    }
}
