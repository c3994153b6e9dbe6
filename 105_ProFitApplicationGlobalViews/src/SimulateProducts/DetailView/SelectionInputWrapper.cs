/*
 * Exposes a SelectionInput to bindings. Text, Key and Enabled read through to it, Checked reads
 * and writes it, and the input's CheckedChanged is relayed as a Checked change notification. The
 * constructor subscribes to the input, and only Dispose removes that handler. The remaining
 * properties are plain storage on the wrapper.
 */
using System;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using ProFit.ProductSelection;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class SelectionInputWrapper : PropertyChangedViewModel, ISelectionInputWrapper, IDisposable
    {
        private readonly SelectionInput _input;

        private bool _isDisposed = false;

        public SelectionInputWrapper(SelectionInput input)
        {
            _input = input;

            input.CheckedChanged += input_CheckedChanged;
        }

        void input_CheckedChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Checked");
        }

        public string Text
        {
             get
            {
                return _input.Text;
            }
        }
        public bool Checked
        {
            get
            {
                return _input.Checked;
            }

            set
            {
                // The handler is detached during the write so the input's own event does not raise
                // a second notification; one is raised explicitly below.
                _input.CheckedChanged -= input_CheckedChanged;
                _input.Checked = value;
                OnPropertyChanged("Checked");
                _input.CheckedChanged += input_CheckedChanged;
            }
        }

        public string Key
        {
             get
            {
                return _input.Key;
            }
        }

        public bool IsPreviewed { get; set; }

        public Visibility Visibility { get; set; }



        public bool Enabled
        {
            get
            {
                return _input.Enabled;
            }
        }

        public string ToolTip { get; set; }

        public string Name { get; set; }

        public bool Visible { get; set; }

        #region IDisposable Members

        /// <summary>
        /// Dispose of memory allocated for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Only the explicit Dispose path unsubscribes, and the flag makes further Dispose
            // calls do nothing.
            if (disposing && !_isDisposed)
            {
                _input.CheckedChanged -= input_CheckedChanged;

                _isDisposed = true;
            }
        }

        #endregion

    }
}
