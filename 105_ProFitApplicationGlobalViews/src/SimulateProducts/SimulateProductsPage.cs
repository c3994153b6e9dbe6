/*
 * Holds one page button's number and label and calls OnChecked with the page number when the
 * button goes from unchecked to checked. The owner keeps only one button checked by unchecking the
 * others through SetUnchecked, which does not call the callback. Clearing a button through
 * IsChecked has no effect.
 */
using System;

using System.Windows;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    public class SimulateProductsPage : ViewModelBase
    {
        #region Private Fields

        private bool _isChecked;

        #endregion Private Fields

        public SimulateProductsPage(int pageNumber, string label, Action<int> onChecked) : base()
        {
            PageNumber = pageNumber;
            Label = label;
            OnChecked = onChecked;
        }

        #region Public Properties

        public int PageNumber { get; set; }

        public string Label { get; set; }

        #endregion Public Properties

        #region Observable Properties

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                // Only a false-to-true change is handled; assigning false, or true again when
                // already checked, does nothing.
                if (!_isChecked & value)
                {
                    _isChecked = value;
                    OnPropertyChanged(() => IsChecked);

                    if (OnChecked != null)
                    {
                        // The callback runs after the change notification, so the owner sees this
                        // page as checked when it handles the call.
                        OnChecked(this.PageNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the state and raises IsChecked without calling OnChecked, so unchecking the other
        /// buttons does not start another selection.
        /// </summary>
        public void SetUnchecked()
        {
            _isChecked = false;
            OnPropertyChanged(() => IsChecked);
        }

        #endregion Observable Properties

        #region Public Methods

        public Action<int> OnChecked { get; set; }
        #endregion Public Methods
    }
}
