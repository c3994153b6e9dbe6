using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.MVC;
using Zenrovio.Graphing.GraphPrimitives;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.TechnicalToolbox.ModelingView;
using CurveCalculationViewModel = ProFit.Application.TechnicalToolbox.ModelingView.CurveCalculationViewModel;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// ViewModel meant to support modeling like views in ProFit. This class shouldn't be used as a base class for optimizer views, 
    /// for those use OptimizationViews.
    /// The Optimizer still uses the view-model interface that was used by modeling views before the CurveCalculationViewModel was created,
    /// but this is a different UI architecture than the optimizer.
    /// </summary>
    public abstract class SideAwareGraphViewModel : SideAwareViewModel
    {
        protected delegate void NoParamDelegate();
        /// <summary>
        /// Guards both curve lists; the getters and setters may run off the UI thread.
        /// </summary>
        protected readonly object CurvesLock = new object();

        /// <summary>
        /// Top-level curve calculations
        /// </summary>
        private IReadOnlyList<CurveCalculationViewModel> _curveCalculations = new List<CurveCalculationViewModel>();

        /// <summary>
        /// Sub-level curve calculations
        /// </summary>
        private readonly List<CurveCalculationViewModel> _curveSubCalculations = new List<CurveCalculationViewModel>();

        /// <summary>
        /// Tracks lines in view state that do not appear in the current view.
        /// This is rebuilt each time RestoreViewState reads a non-empty state.
        /// </summary>
        protected readonly List<string> _ignoredLinesInViewState = new List<string>();

        /// <summary>
        /// The fitting model is kept by the base class for side validity checks.
        /// </summary>
        protected SideAwareGraphViewModel(FittingModel fittingModel)
            : base(fittingModel)
        {
        }

        /// <summary>
        /// Abstract implementation of RefreshCurves that refreshes the top-level curve calculations for generic optimizer views.
        /// This function is supposed to first request the list of Tree (of Curve) values,
        /// then recreate corresponding CurveCalculationViewModels by calling the setter for the CurveCalculations property.
        /// </summary>
        public abstract void RefreshCurves();

        /// <summary>
        /// List of top-level curve calculations that will appear in the TreeView.
        /// </summary>
        public IReadOnlyList<CurveCalculationViewModel> CurveCalculations
        {
            get
            {
                lock (CurvesLock)
                {
                    return _curveCalculations;
                }
            }

            // Clearing the flattened list makes CurveSubCalculations rebuild it from the new roots
            // on next read.
            set
            {
                lock (CurvesLock)
                {
                    _curveCalculations = value;
                    _curveSubCalculations.Clear();
                }

                // Change notifications are raised on the UI dispatcher, outside the lock, so
                // bindings update on the right thread even when the setter runs elsewhere.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(nameof(CurveCalculations));
                    OnPropertyChanged(nameof(CurveSubCalculations));
                });
            }
        }

        /// <summary>
        /// List of second-level curve calculations to be drawn in the curve picker.
        /// </summary>
        public IReadOnlyList<CurveCalculationViewModel> CurveSubCalculations
        {
            get
            {
                lock (CurvesLock)
                {
                    // An empty list means not built yet; with roots that have no children it is
                    // rebuilt on every read and stays empty.
                    if (!_curveSubCalculations.Any())
                    {
                        // Only descendants are gathered, not the top-level calculations
                        // themselves.
                        AddSubCalculationsToSubCalculationCollection(_curveCalculations.Where(x => x.SubCalculations != null).SelectMany(x => x.SubCalculations).AsReadOnlyList());
                    }

                    return _curveSubCalculations.ToList();
                }
            }
        }

        /// <summary>
        /// Recursively add sub-calculations to the sub-calculation collection
        /// </summary>
        private void AddSubCalculationsToSubCalculationCollection(IReadOnlyList<CurveCalculationViewModel> curveCalculationViewModels)
        {
            // Re-entering the same lock from the recursion is allowed because C# locks are
            // reentrant.
            lock (CurvesLock)
            {
                foreach (var viewModel in curveCalculationViewModels)
                {
                    _curveSubCalculations.Add(viewModel);
                    AddSubCalculationsToSubCalculationCollection(viewModel.SubCalculations);
                }
            }
        }

        /// <summary>
        /// Summary:
        ///     Creates a CurveCalculationViewModel for two corresponding
        ///     tree curve structures (one left and one right). The function adds
        ///     trees by pairing children of the left tree with corresponding children of the right
        ///     tree (matching curves by their legend text). Mismatching curves are paired with
        ///     a blank curve in the missing side.
        /// Returns:
        ///     The new CurveCalculationViewModel corresponding to the curves passed in.
        /// </summary>
        public static CurveCalculationViewModel CreateViewModel(Tree<Curve> leftCurves, Tree<Curve> rightCurves, ColorPicker colorPicker)
        {
            // One colour is taken per node, so a tree of five nodes consumes five colours in
            // depth-first order.
            var nextColor = colorPicker.NextColorDescription.Color;
            var result = new CurveCalculationViewModel(leftCurves?.Value, rightCurves?.Value, nextColor)
            {
                Description = leftCurves?.Value == null && rightCurves?.Value == null
                    ? string.Empty
                    : (leftCurves?.Value ?? rightCurves?.Value).Tag as string,
            };

            // Copy of the right children; matched ones are removed so the leftovers are right-only
            // curves.
            var priorityIndexes = new List<Tree<Curve>>(rightCurves?.SubValues != null ? rightCurves.SubValues : Enumerable.Empty<Tree<Curve>>());

            //Pair off corresponding children of the left and right curve trees.
            if (leftCurves?.SubValues != null)
            {
                foreach (var leftCurve in leftCurves.SubValues)
                {
                    //Find the corresponding right tree by comparing Curve.LegendText of children.
                    var rightCurve = priorityIndexes.FirstOrDefault(tree => tree.Value.LegendText == leftCurve.Value.LegendText);
                    if (rightCurve != null)
                    {
                        priorityIndexes.Remove(rightCurve);
                    }

                    // A missing side gets an empty tree, so recursion never receives null for the
                    // left-paired branch.
                    result.SubCalculations.Add(CreateViewModel(leftCurve, rightCurve ?? new Tree<Curve>(), colorPicker));
                }
            }
            // Right-only children are appended after all left-ordered pairs.
            foreach (var rightCurve in priorityIndexes)
            {
                result.SubCalculations.Add(CreateViewModel(new Tree<Curve>(), rightCurve, colorPicker));
            }

            return result;
        }

        public static void InitializeViewModelCalculations(CurveCalculationViewModel curveCalculationViewModel)
        {
            //Initialize as expanded so that the tree view explicitly tells the view model where it stands.
            curveCalculationViewModel.IsRightSupported = false;
            // Only the root is expanded; each direct child starts collapsed but visible
            // binaurally.
            curveCalculationViewModel.IsLeftSupported = false;
            curveCalculationViewModel.IsExpanded = true;
            foreach (var calculation in curveCalculationViewModel.SubCalculations)
            {
                calculation.IsBinauralVisible = true;
                calculation.IsExpanded = false;
            }
        }

        /// <summary>
        /// Recursively call GetNamedViewModels from the root collection of CurveCalculationViewModels.
        /// This creates a unique identified to identifier each CurveCalculationViewModel in the tree
        /// of all curve calculation view models.
        /// This is used for capturing view state such as the expanded state, visibility state, etc.
        /// </summary>
        public static void RecursivelyAddNamedViewModels(Dictionary<string, CurveCalculationViewModel> namedViewModels, IEnumerable<CurveCalculationViewModel> viewModels, string prefix)
        {
            foreach (CurveCalculationViewModel viewModel in viewModels)
            {
                string viewName = viewModel.Identifier;
                // Siblings sharing an identifier get a one-based suffix, for example two "Gain"
                // siblings become "Gain[1]" and "Gain[2]".
                var viewModelsWithThisViewName = viewModels.Where(vm => vm.Identifier == viewModel.Identifier).ToList();
                if (viewModelsWithThisViewName.Count > 1)
                {
                    int index = viewModelsWithThisViewName.ToList().IndexOf(viewModel) + 1;
                    viewName += $"[{index}]";
                }
                // Keys chain the path from the root, such as "/Target/Gain[2]", so the same
                // identifier under different parents stays distinct.
                var key = prefix + "/" + viewName;
                namedViewModels[key] = viewModel;
                RecursivelyAddNamedViewModels(namedViewModels, viewModel.SubCalculations, key);
            }
        }

        /// <summary>
        /// Create a named graph curve
        /// </summary>
        public static Tree<Curve> CreateGraphCurve(Spectrum spectrum, string description)
        {
            return ConvertToGraphCurves(new SpectrumCalculation(spectrum, description));
        }

        /// <summary>
        /// Converts a SpectrumCalculation into a tree of Curves.
        /// </summary>
        public static Tree<Curve> ConvertToGraphCurves(SpectrumCalculation calculation)
        {
            var graphCurve = new Tree<Curve>
            {
                Value = new Curve
                {
                    LegendText = calculation.Description,
                    Tag = calculation,
                    Visible = false,
                },
            };

            // The curve starts hidden; visibility is chosen later by the view model or restored
            // view state.
            UpdateGraphCurve(graphCurve.Value, calculation.GetResult());

            // Cast throws if any sub-calculation is not a SpectrumCalculation.
            foreach (SpectrumCalculation subCalculation in calculation.SubCalculations.Cast<SpectrumCalculation>())
            {
                graphCurve.SubValues.Add(ConvertToGraphCurves(subCalculation));
            }

            return graphCurve;
        }

        /// <summary>
        /// Generically converts an ISpectrumCalculation into a graph curve that can be rendered in a graph control
        /// </summary>
        public static Tree<Curve> ConvertToGraphCurves(ISpectrumCalculation calculation)
        {
            var graphCurve = new Tree<Curve>
            {
                Value =
                    new Curve { LegendText = calculation.Description, Tag = calculation, Visible = false },
            };

            UpdateGraphCurve(graphCurve.Value, calculation.GetResult());

            foreach (ISpectrumCalculation subCalculation in calculation.SubCalculations)
            {
                graphCurve.SubValues.Add(ConvertToGraphCurves(subCalculation));
            }

            return graphCurve;
        }

        /// <summary>
        /// Function to update a Curve from a Spectrum.
        /// Used to update plotted curves from simulation results.
        /// </summary>
        public static void UpdateGraphCurve(Curve graphCurve,
            Spectrum dataCurve)
        {
            graphCurve.CurveStyle = GetDefaultCurveStyle();
            graphCurve.Symbols.Clear();
            foreach (KeyValuePair<int, double> keyValuePair in dataCurve)
            {
                // Points with key zero or below are skipped, so non-positive frequencies never
                // reach the plot.
                if (keyValuePair.Key > 0)
                    graphCurve.Symbols.Add(new Symbol { X = keyValuePair.Key, Y = (float)keyValuePair.Value });
            }
        }

        /// <summary>
        /// Gets the style to use by default for curves
        /// </summary>
        private static CurveStyle GetDefaultCurveStyle()
        {
            return new CurveStyle
            {
                Width = 2.0f
            };
        }

        /// <summary>
        /// Returns true if the curves are equal. Does not consider styling.
        /// </summary>
        public static bool AreCurvesEqual(Curve c1, Curve c2)
        {
            // Symbols are compared pairwise by position, so the same points in another order count
            // as different.
            if (c1.LegendText != c2.LegendText)
                return false;
            if (c1.Symbols.Count != c2.Symbols.Count)
                return false;
            for (int i = 0; i < c1.Symbols.Count; ++i)
            {
                if (c1.Symbols[i].X != c2.Symbols[i].X)
                    return false;
                if (c1.Symbols[i].Y != c2.Symbols[i].Y)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a clone of the given curve object.
        /// </summary>
        public static Curve CloneCurve(Curve curve)
        {
            var clone = new Curve();
            clone.LegendText = curve.LegendText;
            foreach (Symbol symbol in curve.Symbols)
            {
                clone.Symbols.Add(new Symbol { X = symbol.X, Y = symbol.Y });
            }
            // Only legend text and points are copied; Tag and Visible keep their defaults and the
            // style is reset.
            clone.CurveStyle = GetDefaultCurveStyle();

            return clone;
        }

        /// <summary>
        /// Gets a dictionary of named view models, where the key is a string that uniquely identifies
        /// the view model in the tree hierarchy.
        /// </summary>
        protected internal Dictionary<string, CurveCalculationViewModel> GetNamedViewModels()
        {
            var namedViewModels = new Dictionary<string, CurveCalculationViewModel>();
            RecursivelyAddNamedViewModels(namedViewModels, CurveCalculations, string.Empty);
            return namedViewModels;
        }

        /// <summary>
        /// Captures the current view state so that the view can be displayed identically following tab switch, window closure, etc.
        /// </summary>
        protected string CaptureViewState()
        {
            var namedViewModels = GetNamedViewModels();
            var builder = new StringBuilder();
            // Each line holds key, IsExpanded, IsLeftVisible, IsRightVisible; a null nullable bool
            // is written as an empty field.
            foreach (var sideCalculationViewModelPair in namedViewModels)
            {
                var viewModel = sideCalculationViewModelPair.Value;
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", EscapeCommas(sideCalculationViewModelPair.Key), viewModel.IsExpanded, viewModel.IsLeftVisible, viewModel.IsRightVisible);
                builder.AppendLine();
            }
            // Lines for curves absent from this view are written back so their state survives
            // until those curves return.
            foreach (string ignoredLine in _ignoredLinesInViewState)
            {
                builder.AppendLine(ignoredLine);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Resets the curves and settings to what was last captured by CaptureViewState.
        /// This will only work if you haven't reset the model in between, since reseting the model generates a new dictionary of view models.
        /// </summary>
        protected void RestoreViewState(string state)
        {
            if (string.IsNullOrEmpty(state))
                return;
            var namedViewModels = GetNamedViewModels();
            _ignoredLinesInViewState.Clear();
            // Empty lines are skipped; fewer than four fields on a known key throws when indexed.
            foreach (var line in state.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fragments = SplitByUnescapedCommas(line);
                CurveCalculationViewModel viewModel;
                if (namedViewModels.TryGetValue(fragments[0], out viewModel))
                {
                    viewModel.IsExpanded = bool.Parse(fragments[1]);
                    viewModel.IsLeftVisible = ParseNullableBool(fragments[2]);
                    viewModel.IsRightVisible = ParseNullableBool(fragments[3]);
                }
                else
                {
                    // Ignored lines are collected afresh on each restore, so restoring the same
                    // state twice stores no duplicates.
                    _ignoredLinesInViewState.Add(line);
                }
            }
        }

        /// <summary>
        /// Escapes commas in the given string so that they are not misinterpreted as column separators. Any existing
        /// backslashes will be left alone.
        /// </summary>
        private static string EscapeCommas(string str)
        {
            // Backslashes are not escaped, so a key ending in a backslash followed by a comma
            // splits differently when read back.
            return str.Replace(",", @"\,");
        }

        /// <summary>
        /// Returns a string array containing the given line, split by commas. Any commas that are preceded by an
        /// unescaped back slash will be left alone. The back slashes will be removed from escaped commas.
        /// </summary>
        private static string[] SplitByUnescapedCommas(string line)
        {
            string[] fragments = line.Split(',');

            List<string> newFragments = new List<string>();
            string currentFragment = string.Empty;
            foreach (string fragment in fragments)
            {
                // A fragment ending in a backslash is joined with the next, restoring the comma;
                // for example "a\,b,True" yields "a,b" and "True".
                if (fragment.EndsWith("\\"))
                {
                    currentFragment += fragment.Substring(0, fragment.Length - 1) + ",";
                }
                else
                {
                    newFragments.Add(currentFragment + fragment);
                    currentFragment = string.Empty;
                }
            }
            return newFragments.ToArray();
        }

        /// <summary>
        /// Parses a bool from the given string possibly being empty or "". If the given string is empty/null, this
        /// will return null. Throws an exception if the value is something other than an empty string or a bool.
        /// </summary>
        private static bool? ParseNullableBool(string value)
        {
            // bool.Parse accepts "True" or "False" in any case and throws on anything else.
            if (!string.IsNullOrEmpty(value))
                return bool.Parse(value);
            return null;
        }
    }
}
