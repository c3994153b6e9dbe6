using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.TechnicalToolbox.Entity
{
    /// <summary>
    /// Check box bound to a bool adjustment. Without an adjustment it stays enabled, and only user
    /// input changes it.
    /// </summary>
    public class CheckboxPropertyViewModel : ViewModelBase
    {
        private readonly IAdjustment<bool> _adjustment;

        public CheckboxPropertyViewModel(IAdjustment<bool> adjustment = null)
        {
            _adjustment = adjustment;
            if (_adjustment != null)
            {
                IsEnabled = _adjustment.Enabled;
                _isChecked = _adjustment.Position;
                BackingPropertySetter = isChecked => { _adjustment.Position = isChecked; };
                // These handlers keep a reference to this view model from the adjustment until
                // Dispose removes them.
                _adjustment.EnabledChanged += OnAdjustmentEnableChanged;
                _adjustment.PositionChanged += OnAdjustmentPositionChanged;
            }
        }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        private bool _isChecked;
        public bool IsChecked
        { 
            get
            {
                return _isChecked;
            }
            set
            {
                // The setter is forwarded only on a real change, so setting the same value does
                // not write back.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                    BackingPropertySetter?.Invoke(_isChecked);
                }
            }
        }

        private string _displayString;
        /// <summary>
        /// Controls the display of the checkbox label
        /// </summary>
        public string DisplayString
        {
            get
            {
                return _displayString;
            }
            set
            {
                _displayString = value;
                OnPropertyChanged(nameof(DisplayString));
            }
        }

        private string _tooltip;
        /// <summary>
        /// Controls the tooltip for the checkbox label
        /// </summary>
        public string Tooltip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;
                OnPropertyChanged(nameof(Tooltip));
            }
        }
        /// <summary>
        /// This property allows an action to be de-coupled from this viewmodel. This action cannot be invoked
        /// during construction. It is used to forward this viewmodel to a source object using a lambda / delegate.
        /// </summary>
        public Action<bool> BackingPropertySetter { get; set; }
        /// <summary>
        /// This property allows an action to be de-coupled from this viewmodel. This action
        /// will also be invoked when the adjustment bound to this viewmodel has a change event.
        /// </summary>
        public Action<CheckboxPropertyViewModel> CheckboxUpdater { get; set; }


        private void OnAdjustmentEnableChanged(object sender, EventArgs args)
        {
            IsEnabled = ((IReadOnlyAdjustment<bool>)sender).Enabled;
        }

        private void OnAdjustmentPositionChanged(object sender, PositionChangedEventArgs<bool> args)
        {
            // The backing field is set directly so that a change coming from the adjustment is not
            // written back through BackingPropertySetter.
            _isChecked = args.NewPosition;
            OnPropertyChanged(nameof(IsChecked));
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only when disposing; with no adjustment there is nothing to remove.
            if (disposing && _adjustment != null)
            {
                _adjustment.EnabledChanged -= OnAdjustmentEnableChanged;
                _adjustment.PositionChanged -= OnAdjustmentPositionChanged;
            }
        }
    }
}
