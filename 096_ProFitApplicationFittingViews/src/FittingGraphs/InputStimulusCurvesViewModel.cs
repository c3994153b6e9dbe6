/*
 * Builds the input stimulus spectra drawn on one side's fitting graph as sorted point lists. The
 * levels come from the parent FittingGraphViewModel's InputLevels, and visibility combines its
 * TargetCurves flags with two injected display toggles. SetActive subscribes to the toggles, to
 * property observers on both sibling view models and to the instrument's fitting-data events, then
 * refreshes. SetInactive removes all of these. RefreshPoints rebuilds either the multicurve alone
 * or the soft, average and loud curves, then raises change notifications. FittingGraphViewModel
 * and Side must be assigned before activation, because every refresh reads through them.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InputStimulusCurvesViewModel : BinauralFittingViewModel
    {
        #region Private Fields

        /// <summary>
        /// The observers are recreated on each activation and kept in fields so that SetInactive
        /// can unregister from the same instances.
        /// </summary>
        private PropertyObserver<TargetCurveViewModel> _targetCurvePropertyObserver;
        private PropertyObserver<InputLevelsViewModel> _inputLevelsPropertyObserver;
        private FittingGraphViewModel _parent;

        #endregion

        #region Private Properties

        /// <summary>
        /// The instrument is looked up by the imported Side on every access rather than cached.
        /// </summary>
        private IFittingInstrument FittingInstrument => Instruments[Side];

        #endregion

        #region Public Properties

        [Import] public FittingSide Side { get; set; }

        public FittingGraphViewModel FittingGraphViewModel
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Both properties pass straight through to the parent, so the parent must be set before
        /// any member that reads them runs.
        /// </summary>
        private InputLevelsViewModel InputLevels => _parent.InputLevels;

        private TargetCurveViewModel TargetCurves => _parent.TargetCurves;

        #endregion

        #region Viewmodel Properties

        /// <summary>
        /// The curve properties start as empty lists and are replaced with new instances by
        /// RefreshPoints. Their setters raise nothing, so bindings learn of new values only through
        /// RaiseCurvesPropertiesChanged.
        /// </summary>
        public SortedList<int, double> SoftInputStimulusCurve { get; private set; }

        public SortedList<int, double> AverageInputStimulusCurve { get; private set; }

        public SortedList<int, double> LoudInputStimulusCurve { get; private set; }

        public SortedList<int, double> MultiCurveInputStimulusCurve { get; private set; }

        public IShowingInputStimulus ShowingInputStimulusCurves { get; private set; }

        public IShowingMulticurve ShowingMulticurve { get; private set; }

        /// <summary>
        /// A level curve shows only when the global stimulus toggle is on and the matching target
        /// curve is visible. The multicurve checks its own toggle instead.
        /// </summary>
        public bool IsLoudInputStimulusCurveVisible =>
            ShowingInputStimulusCurves.ShowingInputStimulus && TargetCurves.IsLoudCurveVisible;

        public bool IsAverageInputStimulusCurveVisible =>
            ShowingInputStimulusCurves.ShowingInputStimulus && TargetCurves.IsAverageCurveVisible;

        public bool IsSoftInputStimulusCurveVisible =>
            ShowingInputStimulusCurves.ShowingInputStimulus && TargetCurves.IsSoftCurveVisible;

        public bool IsMultiCurveInputStimulusCurveVisible =>
            ShowingInputStimulusCurves.ShowingInputStimulus && ShowingMulticurve.ShowingMultiCurve;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public InputStimulusCurvesViewModel(IShowingInputStimulus showingInputStimulusCurves,
            IShowingMulticurve showingMulticurve, IFittingViewModelContext vmContext) : base(vmContext)
        {
            SoftInputStimulusCurve = new SortedList<int, double>();
            AverageInputStimulusCurve = new SortedList<int, double>();
            LoudInputStimulusCurve = new SortedList<int, double>();
            MultiCurveInputStimulusCurve = new SortedList<int, double>();
            ShowingInputStimulusCurves = showingInputStimulusCurves;
            ShowingMulticurve = showingMulticurve;
        }

        #endregion

        #region InputStimulusPoints Functions

        protected override void SetActive()
        {
            base.SetActive();
            ShowingInputStimulusCurves.ShowingInputStimulusChanged += InputStimulusCurvesVisibilityChangedOrMulticurveChanged;
            ShowingMulticurve.ShowingMultiCurveChanged += InputStimulusCurvesVisibilityChangedOrMulticurveChanged;
            // Called once directly so points and visibility match the current toggle state before
            // any change event arrives.
            InputStimulusCurvesVisibilityChangedOrMulticurveChanged(ShowingInputStimulusCurves, new System.EventArgs());
            WireUpToTargetCurvesPropertyChanged();
            WireUpToInputLevelsPropertyChanged();
            FittingInstrument.FittingDataChanged += FittingDataChanged;
            // This refresh runs even when the stimulus display is off, so the curves already hold
            // data when it is later switched on.
            RefreshPoints();
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            ShowingInputStimulusCurves.ShowingInputStimulusChanged -= InputStimulusCurvesVisibilityChangedOrMulticurveChanged;
            ShowingMulticurve.ShowingMultiCurveChanged -= InputStimulusCurvesVisibilityChangedOrMulticurveChanged;
            UnwireFromTargetCurvesPropertyChanged();
            UnwireFromInputLevelsPropertyChanged();
            FittingInstrument.FittingDataChanged -= FittingDataChanged;
        }
                
        private void RaiseVisibilityPropertiesChanged()
        {
            OnPropertyChanged("IsLoudInputStimulusCurveVisible");
            OnPropertyChanged("IsAverageInputStimulusCurveVisible");
            OnPropertyChanged("IsSoftInputStimulusCurveVisible");
            OnPropertyChanged("IsMultiCurveInputStimulusCurveVisible");
        }

        private void RaiseCurvesPropertiesChanged()
        {
            OnPropertyChanged("SoftInputStimulusCurve");
            OnPropertyChanged("AverageInputStimulusCurve");
            OnPropertyChanged("LoudInputStimulusCurve");
            OnPropertyChanged("MultiCurveInputStimulusCurve");
        }

        /// <summary>
        /// Clears the existing instances before any are replaced. Lists not replaced in a refresh
        /// stay empty: in multicurve mode the soft, average and loud lists remain cleared.
        /// </summary>
        private void ClearAllCurves()
        {
            SoftInputStimulusCurve?.Clear();
            AverageInputStimulusCurve?.Clear();
            LoudInputStimulusCurve?.Clear();
            MultiCurveInputStimulusCurve?.Clear();
        }

        private void RefreshPoints()
        {
            // Without a virtual hearing aid nothing is cleared or raised, so the previous curves
            // stay as they were.
            if (FittingInstrument.VirtualHearingAid != null)
            {
                ClearAllCurves();

                if (ShowingMulticurve.ShowingMultiCurve)
                {
                    var multicurveLevel = InputLevels.MulticurveLevel;
                    var data = GetDataForCurves(new int[]{multicurveLevel});
                    MultiCurveInputStimulusCurve = data[multicurveLevel].ToSortedList();
                }
                else
                {
                    // Levels of zero or below are dropped and repeats are removed. For example,
                    // soft 50, average 65 and loud 65 give a request for [50, 65]; a soft level of
                    // 0 is not requested, and its curve stays empty.
                    var dataNeeded = new List<int> { InputLevels.SoftLevel, InputLevels.AverageLevel, InputLevels.LoudLevel }.Where(a => a > 0).Distinct().ToArray();
                    // If two categories share the same positive level it is requested once, and
                    // both curves are filled from the same data.
                    var data = GetDataForCurves(dataNeeded);
                    // The ContainsKey checks skip any category whose level was filtered out above.
                    if (data.ContainsKey(InputLevels.SoftLevel))
                    {
                        SoftInputStimulusCurve = data[InputLevels.SoftLevel].ToSortedList();
                    }
                    if (data.ContainsKey(InputLevels.AverageLevel))
                    {
                        AverageInputStimulusCurve = data[InputLevels.AverageLevel].ToSortedList();
                    }
                    if (data.ContainsKey(InputLevels.LoudLevel))
                    {
                        LoudInputStimulusCurve = data[InputLevels.LoudLevel].ToSortedList();
                    }
                }

                // Raised after every refresh so that bindings re-read the newly assigned list
                // instances.
                RaiseCurvesPropertiesChanged();
            }
        }

        /// <summary>
        /// For speech stimulus, the spectra come from the hearing aid's input stimulus provider
        /// using the current preset and the fitting formula position. For any other stimulus, a
        /// Broadband100 spectrum is built locally from each level. Dictionary.Add throws on a
        /// repeated level, which the callers avoid by passing distinct levels.
        /// </summary>
        private IReadOnlyDictionary<int, Spectrum> GetDataForCurves(int[] levels)
        {
            if (FittingInstrument.ModelAndTargetParameters.InputStimulus == InputStimulusType.Speech)
            {
                return FittingInstrument.VirtualHearingAid.GetComponent<IInputStimulusProviderService>().GetThirdOctaveBandwidthInputStimulus(
                    levels,
                    InputStimulusType.Speech,
                    FittingInstrument.CurrentPresetIndex,
                    FittingInstrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>().FittingFormula.Position,
                    SpectrumDefinition.Broadband100);
            }
            var result = new Dictionary<int, Spectrum>();
            foreach (var level in levels)
            {
                result.Add(level, new Spectrum(level, SpectrumDefinition.Broadband100));
            }
            return result;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each of these four levels triggers a full refresh. MaxLevel is not observed, so changing
        /// it does not redraw the curves.
        /// </summary>
        private void WireUpToInputLevelsPropertyChanged()
        {
            _inputLevelsPropertyObserver = new PropertyObserver<InputLevelsViewModel>(InputLevels);
            _inputLevelsPropertyObserver.RegisterHandler(il => il.SoftLevel, a => RefreshPoints());
            _inputLevelsPropertyObserver.RegisterHandler(il => il.AverageLevel, a => RefreshPoints());
            _inputLevelsPropertyObserver.RegisterHandler(il => il.LoudLevel, a => RefreshPoints());
            _inputLevelsPropertyObserver.RegisterHandler(il => il.MulticurveLevel, a => RefreshPoints());
        }

        /// <summary>
        /// Target curve visibility changes only re-raise the visibility flags; no spectra are
        /// recomputed.
        /// </summary>
        private void WireUpToTargetCurvesPropertyChanged()
        {
            _targetCurvePropertyObserver = new PropertyObserver<TargetCurveViewModel>(TargetCurves);
            _targetCurvePropertyObserver.RegisterHandler(tc => tc.IsLoudCurveVisible, a => RaiseVisibilityPropertiesChanged());
            _targetCurvePropertyObserver.RegisterHandler(tc => tc.IsAverageCurveVisible, a => RaiseVisibilityPropertiesChanged());
            _targetCurvePropertyObserver.RegisterHandler(tc => tc.IsSoftCurveVisible, a => RaiseVisibilityPropertiesChanged());
        }

        /// <summary>
        /// Unregisters from the observer stored at activation; the next SetActive creates a fresh
        /// one.
        /// </summary>
        private void UnwireFromInputLevelsPropertyChanged()
        {
            _inputLevelsPropertyObserver.UnregisterHandler(il => il.SoftLevel);
            _inputLevelsPropertyObserver.UnregisterHandler(il => il.AverageLevel);
            _inputLevelsPropertyObserver.UnregisterHandler(il => il.LoudLevel);
            _inputLevelsPropertyObserver.UnregisterHandler(il => il.MulticurveLevel);
        }

        private void UnwireFromTargetCurvesPropertyChanged()
        {
            _targetCurvePropertyObserver.UnregisterHandler(tc => tc.IsLoudCurveVisible);
            _targetCurvePropertyObserver.UnregisterHandler(tc => tc.IsAverageCurveVisible);
            _targetCurvePropertyObserver.UnregisterHandler(tc => tc.IsSoftCurveVisible);
        }

        /// <summary>
        /// Only model changes cause a refresh, and only while the stimulus is shown. Curves skipped
        /// while hidden are rebuilt when the toggle is switched back on.
        /// </summary>
        private void FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (e.ModelChanged && ShowingInputStimulusCurves.ShowingInputStimulus)
            {
                RefreshPoints();
            }
        }

        /// <summary>
        /// Shared by both toggles. It refreshes the points only while the stimulus is shown, but it
        /// always raises the visibility flags so hidden curves disappear.
        /// </summary>
        private void InputStimulusCurvesVisibilityChangedOrMulticurveChanged(object sender, System.EventArgs e)
        {
            if (ShowingInputStimulusCurves.ShowingInputStimulus)
            {
                RefreshPoints();
            }
            RaiseVisibilityPropertiesChanged();
        }

        #endregion
    }
}
