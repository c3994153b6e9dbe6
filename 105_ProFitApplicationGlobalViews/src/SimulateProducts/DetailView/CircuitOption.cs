/*
 * Merges a left and a right selection input into one bindable option row that reports checked,
 * enabled and availability state for each side. Either input may be null, and Text and Name use
 * the right input when there is no left one. Checking one side also sets the other when the
 * linkage callback returns true at that moment. The model's SideChanged event makes the row
 * re-raise IsEnabledLeft and IsEnabledRight, because those two depend on the model's current side.
 */
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class CircuitOption : ViewModelBase
    {
        private ISelectionInputWrapper _left;
        private ISelectionInputWrapper _right;
        private MVC.SelectionModel _model;
        /// <summary>
        /// Called on every checked change rather than read once, so linking follows the live state;
        /// a null delegate means the sides are never mirrored.
        /// </summary>
        private Func<bool> _areSidesLinked;

        public CircuitOption(ISelectionInputWrapper left, ISelectionInputWrapper right, MVC.SelectionModel model, Func<bool> areSidesLinked)
            : base()
        {
            _left = left;
            _right = right;
            _model = model;
            _areSidesLinked = areSidesLinked;
            _model.SideChanged += _model_SideChanged;
        }

        /// <summary>
        /// Only the two enabled properties are re-raised, since they are the only members that read
        /// _model.CurrentSide.
        /// </summary>
        private void _model_SideChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(() => IsEnabledLeft);
            OnPropertyChanged(() => IsEnabledRight);
        }

        public string Text
        {
            get { return _left != null ? _left.Text : _right.Text; }
        }

        public string Name
        {
            get { return _left != null ? ((ProductSelectionOption)_left).Name : ((ProductSelectionOption)_right).Name; }
        }

        public bool Enabled
        {
            // Unlike IsEnabledLeft and IsEnabledRight, this ignores the current side and is true
            // when either present input is enabled.
            get { return (_left != null && ((ProductSelectionOption)_left).Enabled) || (_right != null && ((ProductSelectionOption)_right).Enabled); }
        }

        public bool IsCheckedLeft
        {
            get
            {
                return _left != null && _left.Checked;
            }
            set
            {
                // Setting the value the left input already holds does nothing, including no
                // mirroring; e.g. left false, right true, linked, setting false leaves right true.
                if (_left != null && _left.Checked != value)
                {
                    _left.Checked = value;
                    OnPropertyChanged(() => IsCheckedLeft);

                    // The mirror writes _right.Checked directly instead of going through
                    // IsCheckedRight, so the change does not bounce back into this setter.
                    if (_areSidesLinked != null && _areSidesLinked() && _right != null && _right.Checked != value)
                    {
                        _right.Checked = value;
                        OnPropertyChanged(() => IsCheckedRight);
                    }
                }
            }
        }

        public bool IsCheckedRight
        {
            get
            {
                return _right != null && _right.Checked;
            }
            set
            {
                if (_right != null && _right.Checked != value)
                {
                    _right.Checked = value;
                    OnPropertyChanged(() => IsCheckedRight);

                    if (_areSidesLinked != null && _areSidesLinked() && _left != null && _left.Checked != value)
                    {
                        _left.Checked = value;
                        OnPropertyChanged(() => IsCheckedLeft);
                    }
                }
            }
        }

        public bool IsEnabledLeft
        {
            // Three conditions must all hold: FittingSideExtensions.IsSideIncluded accepts Left
            // for the model's CurrentSide, a left input exists, and that input is enabled.
            get { return FittingSideExtensions.IsSideIncluded(_model.CurrentSide, FittingSide.Left) && _left != null && ((ProductSelectionOption)_left).Enabled; }
        }

        public bool IsEnabledRight
        {
            get { return FittingSideExtensions.IsSideIncluded(_model.CurrentSide, FittingSide.Right) && _right != null && ((ProductSelectionOption)_right).Enabled; }
        }

        /// <summary>
        /// Reports only whether an input exists, so the view can show a present but disabled slot
        /// apart from a missing one.
        /// </summary>
        public bool IsAvailableLeft
        {
            get { return _left != null; }
        }

        public bool IsAvailableRight
        {
            get { return _right != null; }
        }
    }
}
