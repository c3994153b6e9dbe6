/*
 * Defines a bindable, checkable print-dialog option that holds a label, support and enabled flags,
 * a check state and a tracking name and value. Only IsChecked and IsEnabled raise change
 * notifications after construction. When SetProperty reports that IsChecked changed, an optional
 * callback runs.
 */
using System;
using System.Globalization;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
    public class ReportOption : PropertyChangedViewModel
    {
        private readonly Action _onChecked;
        private bool _isChecked;
        private bool _isEnabled;

        public ReportOption(
                string displayName,
                bool isSupported,
                bool isEnabled,
                bool initialCheckState,
                string dataTrackingName,
                bool shouldBeFollowedByASeparator = false,
                Action onChecked = null
            )
        {
            // The callback is stored before IsChecked is assigned, because that assignment can
            // already invoke it.
            _onChecked = onChecked;

            DisplayName = displayName;
            IsSupported = isSupported;
            IsEnabled = isEnabled;
            // Because _isChecked starts false, passing true here counts as a change, so onChecked
            // runs during construction.
            IsChecked = initialCheckState;
            DataTrackingName = dataTrackingName;
            ShouldBeFollowedByASeparator = shouldBeFollowedByASeparator;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                // The callback runs on every real transition, both to checked and to unchecked,
                // and not when the same value is assigned again.
                if (SetProperty(ref _isChecked, value, nameof(IsChecked)))
                {
                    _onChecked?.Invoke();
                }
            }
        }

        public bool IsSupported
        {
            get;
            private set;
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                SetProperty(ref _isEnabled, value, nameof(IsEnabled));
            }
        }

        public string DataTrackingName
        {
            get;
            private set;
        }

        /// <summary>
        /// Derived options override this; the base yields "True" or "False" from the check state.
        /// </summary>
        public virtual string DataTrackingValue
        {
            // Always use invariant for data tracking.
            get { return IsChecked.ToString(CultureInfo.InvariantCulture); }
        }

        public bool ShouldBeFollowedByASeparator
        {
            get;
            private set;
        }
    }
}
