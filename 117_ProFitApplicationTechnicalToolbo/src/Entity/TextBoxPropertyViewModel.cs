using PRINOZO.VirtualFitting.Features.Indicators;
using System;
using System.Windows;

namespace ProFit.Application.TechnicalToolbox.Entity
{
    /// <summary>
    /// Text box whose value is refreshed by ValueStringUpdater when a feature changes. The
    /// ValueString setter itself never calls BackingPropertySetter.
    /// </summary>
    public class TextBoxPropertyViewModel : ViewModelBase, IDormerexFeatureChangeListener
    {
        private bool _isReadOnly;
        /// <summary>
        /// If true, this value cannot be set by the user
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        private string _label;
        /// <summary>
        /// The header for the textbox.
        /// </summary>
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        private string _valueString;
        /// <summary>
        /// The text to be displayed in the textbox
        /// </summary>
        public string ValueString
        {
            get
            {
                return _valueString;
            }
            set
            {
                // No equality check is made, so every set raises a change even for the same text.
                _valueString = value;
                OnPropertyChanged(nameof(ValueString));
            }
        }
        /// <summary>
        /// This property allows an action to be de-coupled from this viewmodel. This action cannot be invoked
        /// during construction. It is used to forward this viewmodel to a source object using a lambda / delegate.
        /// </summary>
        public Action<string> BackingPropertySetter { get; set; }
        /// <summary>
        /// This property allows an action to be de-coupled from this viewmodel. This action
        /// will also be invoked when the adjustment bound to this viewmodel has a change event.
        /// </summary>
        public Action<TextBoxPropertyViewModel> ValueStringUpdater { get; set; }

        #region IDormerexFeatureChangeListener members

        /// <summary>
        /// Does nothing until ValueStringUpdater is set.
        /// </summary>
        public void OnDormerexFeatureChanged()
        {
            ValueStringUpdater?.Invoke(this);
        }

        #endregion
    }
}
