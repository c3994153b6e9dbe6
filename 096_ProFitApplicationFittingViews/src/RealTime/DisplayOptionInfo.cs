namespace ProFit.Application.FittingViews.RealTime {
    using System;
    using Zenrovio.Shared.Framework.MVVM;

    /// <summary>
    /// Represents information about a display option.
    /// </summary>
    public class DisplayOptionInfo : PropertyChangedViewModel {
        /// <summary>
        /// A function that gets the current state of the display option.
        /// </summary>
        private readonly Func<DisplayOption, bool> _getState;
        
        /// <summary>
        /// An action that sets the current state of the display option.
        /// </summary>
        private readonly Action<DisplayOption, bool> _setState;

        /// <summary>
        /// A function that defines if the option is enabled.
        /// </summary>
        private readonly Func<bool> _enabledFunc;

        /// <summary>
        /// Initializes an instance of <see cref="DisplayOptionInfo"/>.
        /// </summary>
        /// <param name="displayOption">The display option.</param>
        /// <param name="label">The UI label.</param>
        /// <param name="enabled">A function that defines if the option is enabled.</param>
        /// <param name="getState">A function that gets the current state of the display option.</param>
        /// <param name="setState">An action that sets the current state of the display option.</param>
        public DisplayOptionInfo(DisplayOption displayOption, string label, Func<bool> enabled, Func<DisplayOption, bool> getState, Action<DisplayOption, bool> setState) {
            DisplayOption = displayOption;
            Label = label;
            _enabledFunc = enabled;
            _getState = getState;
            _setState = setState;
            
            // The checks run after the assignments, but the exception still stops construction, so
            // no instance exists with a null accessor. A null enabled function is not rejected,
            // and Enabled would then fail when read.
            if (_getState == null || _setState == null) {
                throw new InvalidOperationException("DisplayOptionInfo getState and setState must be non-null.");
            }
        }

        /// <summary>
        /// Gets the display option.
        /// </summary>
        public DisplayOption DisplayOption { get; }

        /// <summary>
        /// Gets the UI label.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Fires changes when the user prefs have changed.
        /// </summary>
        public void FireUserPrefsChanged() {
            // Enabled and Selected come from delegates over outside state, so bindings refresh
            // only when an owner calls one of these Fire methods.
            OnPropertyChanged(nameof(Enabled));
            OnPropertyChanged(nameof(Selected));
        }

        /// <summary>
        /// Gets a value indicating whether the display option is enabled.
        /// </summary>
        public bool Enabled {
            get {
                return _enabledFunc();
            }
        }

        /// <summary>
        /// Fires changed to the selected state of the item.
        /// </summary>
        public void FireSelectedChanged() {
            OnPropertyChanged(nameof(Selected));
        }

        /// <summary>
        /// Fires changed to the enabled state of the item.
        /// </summary>
        public void FireEnabledChanged() {
            OnPropertyChanged(nameof(Enabled));
        }

        /// <summary>
        /// Gets or sets a value indicating whether the display option is selected.
        /// </summary>
        public bool Selected {
            get {
                return _getState(DisplayOption);
            }
            // The setter raises no notification itself. The owner must call FireSelectedChanged or
            // FireUserPrefsChanged if the state changes.
            set {
                _setState(DisplayOption, value);
            }
        }
    }
}
