/*
 * Backs test-only controls for one side's fitting graph. A toggle shows text boxes holding each
 * curve as comma-separated numbers. Select commands find a named curve control under the main
 * window and select its leftmost handle. Side-prefixed Uids identify the text boxes. The owning
 * FittingGraphViewModel arrives through the internal setter and must be set before
 * CalculateAutoTestingData can fill the Numerical*CurveData strings from its response and
 * frequency translation curves. The EnableTestableCurves app setting gates the data and the text
 * boxes and is read from configuration on every query. The toggle is copied to the other side's
 * graph, so both sides show or hide together.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Windows;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// View Model for Fitting Graph automated testing. Please see AppSetting_EnableTestableCurves below. Essentially, the AppSettings 
    /// flag "EnableTestableCurves" should *never* be enabled in any released product. It's an internal testing-only feature.
    /// 
    /// AutomatedTestingView.xaml, visible when "EnableTestableCurves" is enabled, corresponds to this view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutomatedTestingViewModel : PropertyChangedViewModel
    {
        // Flag to enable test-only UI controls, normally false, see AppSetting_EnableTestableCurves / IsCurveDataVisible
        private bool _viewCurveDataIsChecked;

        /// <summary>
        /// The context is accepted for composition but is not kept; Side is supplied later through
        /// property import.
        /// </summary>
        [ImportingConstructor]
        public AutomatedTestingViewModel(IFittingViewModelContext vmContext)
        {
        }

        /// <summary>
        /// Side chooses which graph container SelectCurve searches and prefixes every text box Uid.
        /// </summary>
        [Import]
        public FittingSide Side { get; set; }

        //internal property, for both communication and persistence between creation/destruction of this VM
        public FittingGraphViewModel FittingGraphViewModel { get; internal set; }

        /// <summary>
        /// Checks if testable (numerical format) curves are enabled
        /// </summary>
        public static bool AppSetting_EnableTestableCurves
        {
            get
            {
                bool result = false;
                // A missing key or text that does not parse leaves result false, so the feature
                // stays off unless the setting parses as true.
                bool.TryParse(ConfigurationManager.AppSettings["EnableTestableCurves"], out result);

                return result;
            }
        }

        /// <summary>
        /// Is Testable (numerical) curve data TextBox visible?
        /// </summary>
        public bool IsCurveDataVisible
        {
            get
            {
                // Both the toggle and the app setting must be true, so toggling without the
                // setting changes nothing on screen.
                return _viewCurveDataIsChecked && AppSetting_EnableTestableCurves;
            }
        }

        /// <summary>
        /// DisplayCurveData: testable curve datea checkbox toggle
        /// </summary>
        public DelegateCommand DisplayCurveData
        {
            get
            {
                // A new command is built on every read; it flips the toggle and raises
                // IsCurveDataVisible by name because that property is computed and has no setter.
                return new DelegateCommand(param =>
                {
                    _viewCurveDataIsChecked = !_viewCurveDataIsChecked;
                    OnPropertyChanged("IsCurveDataVisible");

                    // I hate special casing, especially of this magnitude, but because this is a hieroglyphic stretch
                    // of absurd code, tracking down for a fix which may possibly invalidate the largely internal role
                    // of this test-only control... hey it's test only, of course it doesn't even merit proper coding
                    if (FittingGraphViewModel.OtherGraphViewModel != null)
                    {
                        // The private field of the other instance is written directly, which is
                        // allowed inside the same class, so its state matches this one without
                        // running its toggle and flipping back.
                        FittingGraphViewModel.OtherGraphViewModel.AutomatedTesting._viewCurveDataIsChecked = _viewCurveDataIsChecked;
                        FittingGraphViewModel.OtherGraphViewModel.AutomatedTesting.OnPropertyChanged("IsCurveDataVisible");
                    }
                });
            }
        }

        #region Curves Select
        /// <summary>
        /// SelectSoftCurve
        /// </summary>
        public DelegateCommand SelectSoftCurve
        {
            // Each select command maps to exactly one CurveInputLevel and differs only in that
            // value.
            get { return new DelegateCommand(param => SelectCurve(CurveInputLevel.Soft)); }
        }

        /// <summary>
        /// SelectAverageCurve
        /// </summary>
        public DelegateCommand SelectAverageCurve
        {
            get { return new DelegateCommand(param => SelectCurve(CurveInputLevel.Average)); }
        }

        /// <summary>
        /// SelectLoudCurve
        /// </summary>
        public DelegateCommand SelectLoudCurve
        {
            get { return new DelegateCommand(param => SelectCurve(CurveInputLevel.Loud)); }
        }

        /// <summary>
        /// SelectMaxOutputCurve
        /// </summary>
        public DelegateCommand SelectMaxOutputCurve
        {
            get { return new DelegateCommand(param => SelectCurve(CurveInputLevel.MaxOutput)); }
        }

        /// <summary>
        /// SelectCurve via UI
        /// </summary>
        /// <param name="cil">CurveInputLevel</param>
        private void SelectCurve(CurveInputLevel cil)
        {
            // Right selects "rightGraphContainerGrid"; every other side value selects
            // "leftGraphContainerGrid".
            string graphContainerElementName = Side == FittingSide.Right ? "rightGraphContainerGrid" : "leftGraphContainerGrid";

            string curveName = "";
            switch (cil)
            {
                case CurveInputLevel.Soft:
                    curveName = "_softCurveControl";
                    break;
                case CurveInputLevel.Average:
                    curveName = "_averageCurveControl";
                    break;
                case CurveInputLevel.Loud:
                    curveName = "_loudCurveControl";
                    break;
                case CurveInputLevel.MaxOutput:
                    curveName = "_maxoutputCurveControl";
                    break;
            }

            // The search runs in two steps, first the side's container from the main window and
            // then the curve inside it, so a curve with the same name on the other side is not
            // matched.
            DependencyObject graph = WPFUtilities.FindVisualDescendant(System.Windows.Application.Current.MainWindow, depobj => depobj is FrameworkElement && ((FrameworkElement)depobj).Name == graphContainerElementName) as FrameworkElement;
            FrameworkElement curveInQuestion = WPFUtilities.FindVisualDescendant(graph, depobj => depobj is FrameworkElement && ((FrameworkElement)depobj).Name == curveName) as FrameworkElement;

            // If no element is found nothing happens; a found element is cast to GraphCurveControl
            // before its handle is selected.
            if (curveInQuestion != null)
            {
                ((GraphCurveControl)curveInQuestion).AutomatedTestFunc_SelectLeftmostHandle();
            }
        }
        #endregion

        #region Testable Curve Data

        internal void CalculateAutoTestingData()
        {
            if (AppSetting_EnableTestableCurves)
            {
                // Without the owning graph view model there are no curves to read, so the strings
                // keep their previous values.
                if (FittingGraphViewModel != null)
                {
                    NumericalSoftCurveData = StringizeCurveData(FittingGraphViewModel.ResponseCurves.Soft.Curve);
                    NumericalAverageCurveData = StringizeCurveData(FittingGraphViewModel.ResponseCurves.Average.Curve);
                    NumericalLoudCurveData = StringizeCurveData(FittingGraphViewModel.ResponseCurves.Loud.Curve);
                    NumericalMaxOutputCurveData = StringizeCurveData(FittingGraphViewModel.ResponseCurves.MaxOutput.Curve);
                    // When frequency translation is off, the field holds an empty string instead
                    // of stale data.
                    NumericalFreqTranCurveData = FittingGraphViewModel.FrequencyTranslationCurves.IsFrequencyTranslationEnabled
                        ? StringizeCurveData(FittingGraphViewModel.FrequencyTranslationCurves.ModeledSCurve)
                        : "";
                    // A null property name tells bindings that every property changed, which is
                    // needed because the Numerical properties are auto-properties that raise
                    // nothing themselves.
                    OnPropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// Flattens a curve into alternating key and value fields, e.g. {250: 10.5, 500: 20} gives
        /// "250,10.5,500,20"; a null or empty curve gives an empty string.
        /// </summary>
        private string StringizeCurveData(SortedList<int, double> curve)
        {
            StringBuilder moniker = new StringBuilder();

            if (curve != null)
            {
                // The flag puts a comma before every pair except the first, so the result has no
                // leading separator.
                bool enteredForLoop = true;

                foreach (KeyValuePair<int, double> pair in curve)
                {
                    if (enteredForLoop)
                        enteredForLoop = false;
                    else
                        moniker.Append(',');

                    moniker.Append(pair.Key);
                    moniker.Append(',');
                    moniker.Append(pair.Value);
                }
            }
            return moniker.ToString();
        }

        /// <summary>
        /// These data strings are written only by CalculateAutoTestingData, and the change is
        /// announced by its all-properties notification.
        /// </summary>
        public string NumericalSoftCurveData
        {
            get;
            set;
        }

        public string NumericalAverageCurveData
        {
            get;
            set;
        }

        public string NumericalLoudCurveData
        {
            get;
            set;
        }

        public string NumericalMaxOutputCurveData
        {
            get;
            set;
        }

        public string NumericalFreqTranCurveData
        {
            get;
            set;
        }

        public String SoftBoxUid
        {
            get
            {
                // For example, the Right side gives "RightSoftCurveDataTextBoxUid", so the two
                // sides' boxes never share a Uid.
                return Side.ToString() + "SoftCurveDataTextBoxUid";
            }
        }

        public String AverageBoxUid
        {
            get
            {
                return Side.ToString() + "AverageCurveDataTextBoxUid";
            }
        }

        public String LoudBoxUid
        {
            get
            {
                return Side.ToString() + "LoudCurveDataTextBoxUid";
            }
        }

        public String MaxOutputBoxUid
        {
            get
            {
                return Side.ToString() + "MaxOutputCurveDataTextBoxUid";
            }
        }

        public String FreqTranBoxUid
        {
            get
            {
                // The frequency translation box uses "SpectraliQ" in its Uid instead of
                // "FreqTran".
                return Side.ToString() + "SpectraliQCurveDataTextBoxUid";
            }
        }
        #endregion
    }
}
