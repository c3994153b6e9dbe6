/*
 * Builds the fitting-formula choice lists shown for the left ear, the right ear and both ears, and
 * keeps the selected formula for each side. Each list is rebuilt on every read from the global
 * formula list and the instrument's position map. Selections go through the derived class's
 * TrySetFittingFormula, and Refresh then tells bindings to re-read everything. The second
 * namespace holds a factory that pairs an attenuation-limit mediator with a view model for one
 * instrument side.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.FittingViews.FittingFormula {
    public abstract class FittingFormulaViewModelBase : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel {
        private bool _isEnabled = true;
        private IReadOnlyPair<IFittingInstrument> _instruments;
        /// <summary>
        /// Both selected-choice fields start as empty choices rather than null, because the setters
        /// call Equals on them before any assignment.
        /// </summary>
        private NGIOptionAdjustmentChoice<FittingFormulaName> _leftFittingFormulaSelectedChoice = new FittingFormulaAdjustmentChoice();
        private NGIOptionAdjustmentChoice<FittingFormulaName> _rightFittingFormulaSelectedChoice = new FittingFormulaAdjustmentChoice();

        public abstract FittingSide CurrentSide { get; }
        protected abstract bool AddListSeparator { get; }
        protected abstract bool TrySetFittingFormula(FittingSide side, NGIOptionAdjustmentChoice<FittingFormulaName> fittingFormula);

        /// <summary>
        /// Only the side and the three choice lists are re-announced here, not the selected
        /// choices, so a side change rebuilds the lists while keeping the stored selections.
        /// </summary>
        protected virtual void State_SideChanged(object sender, EventArgs e) {
            OnPropertyChanged("CurrentSide");
            OnPropertyChanged("LeftFittingFormulaChoices");
            OnPropertyChanged("RightFittingFormulaChoices");
            OnPropertyChanged("BinauralFittingFormulaChoices");
        }

        public virtual bool FittingFormulaComboEnabled {
            get {
                return _isEnabled;
            }
            set {
                SetProperty(ref _isEnabled, value, "FittingFormulaComboEnabled");
            }
        }

        /// <summary>
        /// Each read builds a new collection, so a binding sees fresh enabled states after a
        /// notification for this property.
        /// </summary>
        public ObservableCollection<NGIOptionAdjustmentChoice<FittingFormulaName>> LeftFittingFormulaChoices =>
            new(GetFittingFormulaChoicesForSide(FittingSide.Left));

        public ObservableCollection<NGIOptionAdjustmentChoice<FittingFormulaName>> RightFittingFormulaChoices =>
            new(GetFittingFormulaChoicesForSide(FittingSide.Right));

        /// <summary>
        /// Intersects the two sides by Name, keeping left order and left instances. For example,
        /// left [A, B, C] and right [C, A] with right A disabled gives [A (disabled), C]. A left
        /// entry stays enabled only if its right match is enabled too. Because separators share the
        /// Undefined name, a separator on the left matches one on the right.
        /// </summary>
        public ObservableCollection<NGIOptionAdjustmentChoice<FittingFormulaName>> BinauralFittingFormulaChoices {
            get {
                var leftChoices = GetFittingFormulaChoicesForSide(FittingSide.Left);
                var rightChoices = GetFittingFormulaChoicesForSide(FittingSide.Right);
                var commonChoices = new ObservableCollection<NGIOptionAdjustmentChoice<FittingFormulaName>>();

                for (int i = 0; i < leftChoices.Count; i++) {
                    var binauralChoice = leftChoices[i];
                    var matchingChoice = rightChoices.FirstOrDefault(c => c.Name == binauralChoice.Name);
                    if (matchingChoice is not null) {
                        if (!matchingChoice.IsEnabled) {
                            binauralChoice.IsEnabled = matchingChoice.IsEnabled;
                        }
                        commonChoices.Add(binauralChoice);
                    }
                }

                return commonChoices;
            }
        }

        public NGIOptionAdjustmentChoice<FittingFormulaName> LeftFittingFormulaSelectedChoice {
            get {
                return _leftFittingFormulaSelectedChoice;
            }
            set {
                // Setting the stored value again does nothing and raises no notification.
                if (!_leftFittingFormulaSelectedChoice.Equals(value)) {
                    // A null or Undefined value, such as a separator row, is refused. The
                    // notification makes the combo box re-read and show the previous choice.
                    if (value is null || value.Name == FittingFormulaName.Undefined) {
                        OnPropertyChanged("LeftFittingFormulaSelectedChoice");
                        return;
                    }

                    if (TrySetFittingFormula(FittingSide.Left, value)) {
                        _leftFittingFormulaSelectedChoice = value;
                        // In binaural mode the right side follows only when its own list offers an
                        // equal choice, so the two sides can still end up different.
                        if (CurrentSide == FittingSide.Binaural && RightFittingFormulaChoices.Contains(value)) {
                            _rightFittingFormulaSelectedChoice = value;
                        }
                    }

                    // Runs whether or not TrySetFittingFormula succeeded, so after a refused
                    // change the view falls back to the stored selection.
                    Refresh();
                }
            }
        }

        public NGIOptionAdjustmentChoice<FittingFormulaName> RightFittingFormulaSelectedChoice {
            get {
                return _rightFittingFormulaSelectedChoice;
            }
            set {
                if (!_rightFittingFormulaSelectedChoice.Equals(value)) {
                    if (value is null || value.Name == FittingFormulaName.Undefined) {
                        OnPropertyChanged("RightFittingFormulaSelectedChoice");
                        return;
                    }

                    if (TrySetFittingFormula(FittingSide.Right, value)) {
                        _rightFittingFormulaSelectedChoice = value;
                        if (CurrentSide == FittingSide.Binaural && LeftFittingFormulaChoices.Contains(value)) {
                            _leftFittingFormulaSelectedChoice = value;
                        }
                    }

                    Refresh();
                }
            }
        }

        public NGIOptionAdjustmentChoice<FittingFormulaName> BinauralFittingFormulaSelectedChoice {
            get {
                // When the sides differ, a new empty choice is returned so the binaural combo
                // shows no selection.
                if (!_leftFittingFormulaSelectedChoice.Equals(_rightFittingFormulaSelectedChoice)) {
                    return new FittingFormulaAdjustmentChoice();
                }
                return _leftFittingFormulaSelectedChoice;
            }
            set {
                // Acts only in binaural mode, only while both sides agree, and only for a new
                // value. Otherwise the assignment is silently dropped.
                if ((CurrentSide == FittingSide.Binaural) && _rightFittingFormulaSelectedChoice.Equals(_leftFittingFormulaSelectedChoice) 
                    && !_leftFittingFormulaSelectedChoice.Equals(value)) {

                    if (value is null || value.Name == FittingFormulaName.Undefined) {
                        // Refusing a value here re-announces the per-side selections, because the
                        // binaural getter reads them.
                        OnPropertyChanged("LeftFittingFormulaSelectedChoice");
                        OnPropertyChanged("RightFittingFormulaSelectedChoice");
                        return;
                    }

                    if (TrySetFittingFormula(FittingSide.Binaural, value)) {
                        _leftFittingFormulaSelectedChoice = value;
                        _rightFittingFormulaSelectedChoice = value;
                    }

                    Refresh();
                }
            }
        }

        protected IReadOnlyPair<IFittingInstrument> Instruments {
            get { return _instruments; }
            set { _instruments = value; }
        }

        /// <summary>
        /// These accessors dereference _instruments without a check, so Instruments must be
        /// assigned before they are used.
        /// </summary>
        protected IFittingInstrument LeftFI => _instruments.Left;
        protected IFittingInstrument RightFI => _instruments.Right;

        protected FittingFormulaViewModelBase() { }

        /// <summary>
        /// Seeds the stored selections without calling TrySetFittingFormula or raising
        /// notifications. A null choice becomes an empty choice so the fields never hold null. A
        /// side that includes both ears sets both fields.
        /// </summary>
        protected void InitializeSelectedFittingFormulaChoice(FittingSide side, NGIOptionAdjustmentChoice<FittingFormulaName> choice) {
            if (side.IsSideIncluded(FittingSide.Left)) {
                _leftFittingFormulaSelectedChoice = choice ?? new FittingFormulaAdjustmentChoice();
            }

            if (side.IsSideIncluded(FittingSide.Right)) {
                _rightFittingFormulaSelectedChoice = choice ?? new FittingFormulaAdjustmentChoice();
            }
        }

        /// <summary>
        /// Announcing the choice lists makes bindings rebuild them, and rebuilding a list can
        /// itself change an instrument's formula.
        /// </summary>
        protected virtual void Refresh() {
            OnPropertyChanged("CurrentSide");
            OnPropertyChanged("LeftFittingFormulaSelectedChoice");
            OnPropertyChanged("RightFittingFormulaSelectedChoice");
            OnPropertyChanged("BinauralFittingFormulaSelectedChoice");
            OnPropertyChanged("LeftFittingFormulaChoices");
            OnPropertyChanged("RightFittingFormulaChoices");
            OnPropertyChanged("BinauralFittingFormulaChoices");
        }

        /// <summary>
        /// Starts from every available formula, then adds the formula each supported side currently
        /// uses when it is defined and not already listed. This keeps a side's current formula in
        /// the candidate set even if the manager does not list it.
        /// </summary>
        private List<FittingFormulaAdjustmentChoice> GetAllFittingFormulas(FittingSide side) {
            var allFittingFormulaChoices = new List<FittingFormulaAdjustmentChoice>();

            foreach (var ffItem in FittingFormulaListManager.Instance.AvailableFittingFormulas.Values) {
                allFittingFormulaChoices.Add(FittingFormulaAdjustmentChoice.FromItem(ffItem));
            }

            foreach (var singleSide in _instruments.SupportedSide.GetSingleSideIterator()) {
                FittingFormulaName name = _instruments[singleSide].ModelAndTargetParameters.FittingFormula;
                FittingFormulaItem item = FittingFormulaListManager.Instance.GetFittingFormulaItem(name);
                if (name != FittingFormulaName.Undefined) {
                    var ffAdjustmentChoice = FittingFormulaAdjustmentChoice.FromItem(item);
                    if (!allFittingFormulaChoices.Contains(ffAdjustmentChoice)) {
                        allFittingFormulaChoices.Add(ffAdjustmentChoice);
                    }
                }
            }

            return allFittingFormulaChoices;
        }

        private List<FittingFormulaAdjustmentChoice> GetFittingFormulaChoicesForSide(FittingSide side) {
            // Without instruments or a virtual hearing-aid configuration for the side, an empty
            // list is returned and no formula reset takes place.
            var config = _instruments?[side]?.VirtualHearingAid;
            if (config == null) {
                return new List<FittingFormulaAdjustmentChoice>();
            }

            var choices = GetAllFittingFormulas(side);
            var positionMap = config.GetComponent<IFittingConfigurationFeature>().FittingFormula.PositionMap;

            List<FittingFormulaAdjustmentChoice> ffChoices = [];

            bool prevFormulaEnabled = true;
            bool resetAdaptiveFittingFormulaAtExit = false;
            // Candidates whose item cannot be found, or whose formula is not in the position map,
            // are left out of the result. Disabled ones stay in the list but are marked disabled.
            foreach (var adjustmentChoice in choices) {
                var formulaItem = FittingFormulaListManager.Instance.GetFittingFormulaItem(adjustmentChoice.Position);
                bool isEnabled = true;

                if (formulaItem != null) {
                    // A missing position only flags a reset when it is the formula this side
                    // currently uses.
                    if (!positionMap.ContainsPosition(formulaItem.FittingFormula)) {
                        if (_instruments[side].ModelAndTargetParameters.FittingFormula == formulaItem.FittingFormula) {
                            resetAdaptiveFittingFormulaAtExit = true;
                        }
                    }
                    else {
                        if (!positionMap[formulaItem.FittingFormula].Enabled) {
                            if (_instruments[side].ModelAndTargetParameters.FittingFormula == formulaItem.FittingFormula) {
                                resetAdaptiveFittingFormulaAtExit = true;
                            } 
                            isEnabled = false;
                        }

                        // prevFormulaEnabled holds whether the last added formula was linear. A
                        // separator goes in only where a linear formula follows a non-linear one
                        // and the derived class asks for separators. For example, non-linear A
                        // then linear B and C gives A, "-", B, C. No separator is added before the
                        // first entry.
                        if (ffChoices.Count > 0 && !prevFormulaEnabled && formulaItem.IsFormulaLinear && AddListSeparator) {
                            // The separator has the Undefined name and is enabled, so it can be
                            // clicked. The selected-choice setters then refuse it.
                            ffChoices.Add(new FittingFormulaAdjustmentChoice(FittingFormulaName.Undefined, "-", true));
                        }

                        FittingFormulaAdjustmentChoice choice = new FittingFormulaAdjustmentChoice(formulaItem.FittingFormula, formulaItem.ToString(), isEnabled);

                        ffChoices.Add(choice);
                        // Only entries that are actually added update this flag, so skipped
                        // candidates do not affect where separators go.
                        prevFormulaEnabled = formulaItem.IsFormulaLinear;
                    }
                }
            }

            if (resetAdaptiveFittingFormulaAtExit) {
                FittingFormulaItem item = FittingFormulaListManager.Instance.GetFittingFormulaItem(
                    new TargetTabUserPreferencesFacade().DefaultAdultFittingFormula);
                IModelAndTargetParameters ffConfig = _instruments[side].ModelAndTargetParameters;
                // When the instrument's current formula is missing from this device's position map
                // or disabled there, it is replaced by the adult default from user preferences, or
                // by Genesis when that default is unknown or not among the enabled listed choices.
                // Reading the choices can therefore change the instrument's formula.
                ffConfig.FittingFormula = (item == null || !(ffChoices.Where(c => c.IsEnabled).Select(c => c.Position).Contains(item?.FittingFormula)))
                    ? FittingFormulaName.Genesis : item.FittingFormula;
            }

            return ffChoices;
        }
    }
}

namespace ProFit.Application.FittingViews.FineTuning {
    public class AttenuationLimitOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int> {

        /// <summary>
        /// BinauralEnablingMode.OR is passed to the base factory, which applies it to how the two
        /// sides' adjustments are enabled together.
        /// </summary>
        public AttenuationLimitOptionAdjustmentViewModelFactory() : base(BinauralEnablingMode.OR) { }

        /// <summary>
        /// The mediator gets both sides' adjustment infos, the delegate that says whether changes
        /// apply binaurally, and the transaction manager for grouping change events.
        /// </summary>
        public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager) {
            return new RegularAttenuationLimitAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager);
        }

        public override OptionAdjustmentViewModel<int> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<int> mediator, AdjustmentInfo<int> adjustmentInfo) {
            // The view model uses the instrument's side converted to a FittingSide, and takes its
            // name, tooltip source and sorter from the base factory.
            return new VolumeControlRangeStringIDOptionAdjustmentViewModel(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, AdjustmentName, ChoiceToolTipSource, Sorter);
        }
    }
}
