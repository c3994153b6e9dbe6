/*
 * Wraps one SelectionInput as a bindable option for a fitting side. The constructor copies the
 * input's text, tooltip and key, takes the side from the parent view model and subscribes to the
 * input's CheckedChanged and EnabledChanged events, so Checked and Enabled raise property changes
 * when the input changes. Setting Checked writes through to the input and clears the parent's
 * Cancelled flag. Dispose detaches both handlers.
 */
using System;
using System.Windows;
using ProFit.Framework.Components;
using ProFit.ProductSelection;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class ProductSelectionOption : PropertyChangedViewModel, ISelectionInputWrapper, IDisposable
    {
        private readonly SelectionInput _productSelectionInput;
        private string _name;
        private string _key;
        private string _toolTip;
        private readonly ProductSelectionSideViewModel _parent;
        private bool _isDisposed;
        private bool _IsPreviewed;
        private FittingSide _side;


        public ProductSelectionOption(ProductSelectionSideViewModel parent, SelectionInput input)
        {
            _parent = parent;
            _productSelectionInput = input;
            Name = input.Text;
            ToolTip = input.Tooltip;
            Key = input.Key;
            // These subscriptions let the input keep a reference to this option until Dispose
            // removes them.
            input.CheckedChanged += _productSelectionInput_CheckedChanged;
            input.EnabledChanged += _productSelectionInput_EnabledChanged;
            Side = parent.Side;
        }

        private void _productSelectionInput_EnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Enabled));
        }

        private void _productSelectionInput_CheckedChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Checked));
        }

        public string Name
        {
            get => _name;
            private set => SetProperty(ref _name, value);
        }

        public string Key
        {
            get => _key;
            private set => SetProperty(ref _key, value);
        }

        public string ToolTip
        {
            get => _toolTip;
            set => SetProperty(ref _toolTip, value);
        }

        /// <summary>
        /// Visible is true whenever an input was passed in, and Checked depends on it.
        /// </summary>
        public bool Visible => _productSelectionInput != null;

        /// <summary>
        /// The property pattern gives false both for a missing input and for a disabled one.
        /// </summary>
        public bool Enabled => _productSelectionInput is { Enabled: true };

        public bool IsPreviewed
        {
            get => _IsPreviewed;
            set => SetProperty(ref _IsPreviewed, value);
        }

        public FittingSide Side
        {
            get => _side;
            private set => SetProperty(ref _side, value);
        }

        /// <summary>
        /// This is a fixed value and does not follow Visible.
        /// </summary>
        public Visibility Visibility => Visibility.Visible;

        public bool Checked
        {
            get => Visible && _productSelectionInput != null && _productSelectionInput.Checked;
            set
            {
                // With no input, the value is dropped and no change is raised.
                if (_productSelectionInput != null)
                {
                    _productSelectionInput.Checked = value;
                    // A user toggle ends a pending cancel on the parent, so the parent no longer
                    // treats its state as cancelled.
                    if (_parent.Cancelled)
                    {
                        _parent.Cancelled = false;
                    }

                    OnPropertyChanged(nameof(Checked));
                }
            }
        }

        public string Text { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _isDisposed guard makes repeated calls do nothing. A call with false also does
        /// nothing, and no finalizer exists to make that call.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing && !_isDisposed)
            {
                _productSelectionInput.CheckedChanged -= _productSelectionInput_CheckedChanged;
                _productSelectionInput.EnabledChanged -= _productSelectionInput_EnabledChanged;
                _isDisposed = true;
            }
        }
    }
}
