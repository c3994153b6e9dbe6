/*
 * Wraps a pair of left and right graph curves as a binaural checkbox item whose visibility
 * settings read and write the curves' Visible flags, and which can nest other items through
 * SubCalculations to form a tree. The constructor converts the given drawing color into a WPF
 * color and brush, takes the item's name from the curve's SpectrumCalculation tag or legend text,
 * and subscribes to visibility changes so bound views refresh. The select and deselect commands
 * push a visibility state down the tree of sub-calculations, and the y-axis helpers give rounded
 * bounds over the symbols of the visible curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Utils;
using Zenrovio.Graphing.GraphPrimitives;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
    public class CurveCalculationViewModel : BinauralCheckBoxViewModel
    {
        public string Description { get; set; }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Derived from the list count; only replacing SubCalculations through its setter raises a
        /// change notice for it, while adding to the existing list does not.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return SubCalculations.Count > 0;
            }
        }

        public Brush Color { get; set; }

        public System.Windows.Media.Color LineColor { get; set; }

        private SortedList<int, double> _leftCurvePoints;
        /// <summary>
        /// Gets the left curve points.
        /// </summary>
        /// <value>The left curve points.</value>
        public SortedList<int, double> LeftCurvePoints
        {
            get
            {
                // Built on first read and then cached; if the curve is null or its Tag is not a
                // SpectrumCalculation, the cache is an empty list rather than null.
                if (_leftCurvePoints == null)
                {
                    _leftCurvePoints = LeftCurve?.Tag is SpectrumCalculation
                        ? ((SpectrumCalculation)LeftCurve.Tag).GetResult().ToSortedList()
                        : new SortedList<int, double>();
                }
                return _leftCurvePoints;
            }
        }

        private SortedList<int, double> _rightCurvePoints;
        /// <summary>
        /// Gets the right curve points.
        /// </summary>
        /// <value>The right curve points.</value>
        public SortedList<int, double> RightCurvePoints
        {
            get
            {
                if (_rightCurvePoints == null)
                {
                    _rightCurvePoints = RightCurve?.Tag is SpectrumCalculation
                        ? ((SpectrumCalculation)RightCurve.Tag).GetResult().ToSortedList()
                        : new SortedList<int, double>();
                }
                return _rightCurvePoints;
            }
        }

        /// <summary>
        /// Gets the left curve.
        /// </summary>
        public Curve LeftCurve { get; }

        /// <summary>
        /// Gets the right curve.
        /// </summary>
        public Curve RightCurve { get; }

        private List<CurveCalculationViewModel> _subCalculations =
            new List<CurveCalculationViewModel>();
        public List<CurveCalculationViewModel> SubCalculations
        {
            get
            {
                return _subCalculations;
            }
            set
            {
                // List equality here is by reference, so assigning the same list instance raises
                // no notifications.
                if (Equals(value, _subCalculations))
                {
                    return;
                }
                _subCalculations = value;
                OnPropertyChanged(nameof(SubCalculations));
                OnPropertyChanged(nameof(IsExpandable));
            }
        }

        public ICommand SelectAllCommand { get; }
        public ICommand DeselectAllCommand { get; }

        /// <summary>
        /// Uses two fresh curves and black, so both sides count as supported.
        /// </summary>
        public CurveCalculationViewModel() : this(new Curve(), new Curve(), System.Drawing.Color.Black)
        {
        }

        public CurveCalculationViewModel(Curve leftCurve, Curve rightCurve, System.Drawing.Color color)
        {
            // Placeholder values; BindToCurve overwrites Name whenever either curve is non-null.
            Name = "";
            Description = "";
            IsExpanded = true;

            // Sub-CalculationS - CurveCalculationViewModel (which can have sub calculations) have
            // subcalculations that are each a CurveCalculationViewModel with subcalculations of their own.
            SubCalculations = new List<CurveCalculationViewModel>();
            // Both commands keep a reference to this item and differ only in the visibility they
            // apply.
            SelectAllCommand = new PropagateSelectionCommand
                { CurveCalculationViewModel = this, DesiredVisibleState = true };
            DeselectAllCommand = new PropagateSelectionCommand
                { CurveCalculationViewModel = this, DesiredVisibleState = false };

            LineColor = ConvertColor(color);
            Color = new SolidColorBrush(LineColor);

            LeftCurve = leftCurve;
            RightCurve = rightCurve;

            // A null curve marks that side unsupported; the other side still works.
            IsLeftSupported = LeftCurve != null;
            IsRightSupported = RightCurve != null;

            // The right curve is bound first and the left last, so when both exist the left
            // curve's description or legend text wins for Name and Identifier.
            BindToCurve(RightCurve, color);
            BindToCurve(LeftCurve, color);
        }

        private System.Windows.Media.Color ConvertColor(System.Drawing.Color color)
        {
            return new System.Windows.Media.Color
            {
                A = color.A,
                R = color.R,
                G = color.G,
                B = color.B
            };
        }

        /// <summary>
        /// Ignores a null curve; otherwise sets the name from the curve, paints the curve in the
        /// original drawing color, and hooks its visibility event.
        /// </summary>
        private void BindToCurve(Curve curve, System.Drawing.Color color)
        {
            if (curve != null)
            {
                if (curve.Tag is SpectrumCalculation c)
                {
                    Name = c.Description;
                    Identifier = c.Description;
                }
                else
                {
                    Name = curve.LegendText;
                    Identifier = curve.LegendText;
                }

                curve.CurveStyle.Color = color;

                curve.VisibleChanged += curve_VisibleChanged;
            }
        }

        private void curve_VisibleChanged(object sender, EventArgs e)
        {
            // A null property name is the usual INotifyPropertyChanged signal that every property
            // changed, so all bindings on this item re-read.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Always executable, so CanExecuteChanged is never needed; Execute works on the item it
        /// was built for and then on its children.
        /// </summary>
        private class PropagateSelectionCommand : ICommand
        {
            public CurveCalculationViewModel CurveCalculationViewModel { get; set; }
            public bool DesiredVisibleState { get; set; }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                // Sets this node's own visibility first, before any children are visited.
                CurveCalculationViewModel.IsBinauralVisible = DesiredVisibleState;

                var shouldOpateSubCalcs = CurveCalculationViewModel.SubCalculations != null;

                //When selecting, collapsed subcalcs are left as they are
                if (DesiredVisibleState && !CurveCalculationViewModel.IsExpanded)
                {
                    // For example, with DesiredVisibleState true and IsExpanded false, only this
                    // node is shown and its children keep their state; deselecting always
                    // recurses.
                    shouldOpateSubCalcs = false;
                }

                //Select any subcalcs
                if (shouldOpateSubCalcs)
                {
                    foreach (var vm in CurveCalculationViewModel.SubCalculations)
                    {
                        // A new command per child applies the same collapsed rule at each level
                        // and raises a refresh on each node.
                        new PropagateSelectionCommand
                        {
                            CurveCalculationViewModel = vm,
                            DesiredVisibleState = DesiredVisibleState
                        }.Execute(null);
                    }
                }

                //update the ui
                CurveCalculationViewModel.OnPropertyChanged(null);
            }
        }

        #region y-axis operations
        /// <summary>
        /// Gets the maximum shown y value.
        /// </summary>
        /// <returns>The maximum shown value, rounded up to the next multiple of ten.</returns>
        internal double GetMaxVisibleYValue()
        {
            // Starts at the lowest double so either visible side can raise it; if neither is
            // visible, the result stays near double.MinValue, and a visible curve with no symbols
            // makes Max throw.
            var max = double.MinValue;

            if (IsLeftVisible == true)
            {
                max = Math.Max(max, LeftCurve.Symbols.Cast<Symbol>().Max(s => s.Y));
            }

            if (IsRightVisible == true)
            {
                max = Math.Max(max, RightCurve.Symbols.Cast<Symbol>().Max(s => s.Y));
            }

            // Rounds up to a multiple of ten: a maximum of 57.3 gives 60, and -12 gives -10.
            return 10 * Math.Ceiling(max / 10);
        }

        /// <summary>
        /// Gets the minimum shown y value.
        /// </summary>
        /// <returns>The minimum shown value, rounded down to the next multiple of ten.</returns>
        internal double GetMinVisibleYValue()
        {
            // Mirrors the maximum: starts at the highest double and is lowered only by the visible
            // sides.
            var min = double.MaxValue;

            if (IsLeftVisible == true)
            {
                min = Math.Min(min, LeftCurve.Symbols.Cast<Symbol>().Min(s => s.Y));
            }

            if (IsRightVisible == true)
            {
                min = Math.Min(min, RightCurve.Symbols.Cast<Symbol>().Min(s => s.Y));
            }

            // Rounds down to a multiple of ten: a minimum of 57.3 gives 50, and -12 gives -20.
            return 10 * Math.Floor(min / 10);
        }
        #endregion  // y-axis operations

        #region Overrides of BinauralViewModelBase

        /// <summary>
        /// Visibility of the left side is the left curve's own Visible flag, so the checkbox state
        /// and the graph stay in step.
        /// </summary>
        protected override bool LeftState
        {
            get
            {
                return LeftCurve.Visible;
            }
            set
            {
                LeftCurve.Visible = value;

                // Notifies only when the cache has been built and is empty; a cache that was never
                // read (null) or has points raises nothing.
                if (_leftCurvePoints?.Any() == false)
                {
                    OnPropertyChanged(
                        nameof(LeftCurvePoints)
                    );
                }
            }
        }

        protected override bool RightState
        {
            get
            {
                return RightCurve.Visible;
            }
            set
            {
                RightCurve.Visible = value;

                // Same condition as the left side, applied to the right cache.
                if (_rightCurvePoints?.Any() == false)
                {
                    OnPropertyChanged(
                        nameof(RightCurvePoints)
                    );
                }
            }
        }

        #endregion
    }
}
