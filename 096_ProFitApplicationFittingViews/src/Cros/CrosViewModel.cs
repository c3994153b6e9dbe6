/*
 * Drives the CROS page: it exposes the BiCros mode and balance adjustments as binaural adjustment
 * view models, turns the balance choices into slider ticks, and names the side each instrument
 * serves. RefreshAdjustmentViewModels rebuilds both adjustment view models and clears the cached
 * ticks. BalanceOptions then rebuilds the ticks from each choice's IsSelected, while a balance
 * position change rebuilds them from the new position. While active, the view listens to the
 * balance, every preset's mode and both memory providers; all of these except the balance just
 * re-raise BiCrosEnabled. Slider picks return through BalanceValueChangedCommand, which marks the
 * picked choice selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Cros
{
    /// <summary>
    /// NonShared export: MEF creates a new instance for each import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CrosViewModel : AdjustmentFittingViewModel
    {
        #region Private Members

        /// <summary>
        /// The choice with this Position is marked Home, and tick labels count outward from this
        /// index: the label is |index - 5|, so index 0 reads 5, index 5 reads 0 and index 8 reads
        /// 3.
        /// </summary>
        private const int NominalBalancePosition = 5;

        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
        private readonly IMemoryEnvironmentProvider _memoryEnvironmentProvider;
        private List<SliderTickData> _balanceOptions;
        private DelegateCommand _balanceValueChangedCommand;

        #endregion

        #region Construction

        [ImportingConstructor]
        public CrosViewModel(IFittingViewModelContext context,
                    ICurrentMemoryIndexProvider currentMemoryIndexProvider,
                    IMemoryEnvironmentProvider memoryEnvironmentProvider)
            : base(context)
        {
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            _memoryEnvironmentProvider = memoryEnvironmentProvider;
        }

        #endregion

        #region Balance Options Display

        public List<SliderTickData> BalanceOptions
        {
            get
            {
                // Built lazily from the current selection and cached; the cache is replaced when
                // the balance position changes and cleared when the adjustments are refreshed.
                return _balanceOptions ??= CalculateBalanceOptionsForPosition();
            }
        }

        /// <summary>
        /// When position is given, each tick is selected by comparing its choice's Position to it;
        /// otherwise the choice's own IsSelected flag decides. While BalanceControlAdjustment is
        /// not yet built, the result is an empty list, so bindings get no ticks.
        /// </summary>
        private List<SliderTickData> CalculateBalanceOptionsForPosition(int? position = null)
        {
            if (BalanceControlAdjustment == null)
            {
                return [];
            }

            List<SliderTickData> options = [];
            // Cast throws if any available choice is not an NGIOptionAdjustmentChoice<int>, so the
            // balance adjustment must offer only such choices.
            IEnumerable<NGIOptionAdjustmentChoice<int>> adjustmentsToUse =
                BalanceControlAdjustment.ActiveAdjustment.AvailableChoices
                                        .Cast<NGIOptionAdjustmentChoice<int>>();

            // must be reversed for 'Left' fittings
            if (SupportedSide == FittingSide.Left)
            {
                // After reversal, labels are still computed from the enumeration index, while Home
                // still follows each choice's own Position.
                adjustmentsToUse = adjustmentsToUse.OrderByDescending(x => x.Position);
            }

            int index = 0;
            foreach (NGIOptionAdjustmentChoice<int> choice in adjustmentsToUse)
            {
                SliderTickData sliderTickData = new()
                {
                    Home = choice.Position == NominalBalancePosition,
                    Label = Math.Abs(index - NominalBalancePosition)
                                    .ToString(System.Globalization.CultureInfo.CurrentCulture),
                    Param = choice,
                    Selected = position.HasValue ? choice.Position == position!.Value : choice.IsSelected,
                    SelectOnDragReleaseOnly = true,
                };

                options.Add(sliderTickData);
                index++;
            }

            return options;
        }

        #endregion

        #region General Properties

        /// <summary>
        /// Taken from the instrument on CurrentSide, and null when that instrument has no virtual
        /// hearing aid. BiCrosEnabled, InitialValue, GetInstrumentCrosName and both activation
        /// methods dereference it directly, so they require it to be present.
        /// </summary>
        public ICrosFeature CrosFeature => Instruments[CurrentSide].VirtualHearingAid?.GetComponent<ICrosFeature>();

        public string RightInstrumentCrosName => GetInstrumentCrosName(FittingSide.Right);

        public string LeftInstrumentCrosName => GetInstrumentCrosName(FittingSide.Left);

        /// <summary>
        /// Reads the preset at the current memory index, not an instrument's CurrentPresetIndex.
        /// Its change is signalled only through UpdateEnabledStates.
        /// </summary>
        public bool BiCrosEnabled => CrosFeature.FeaturePresets[_currentMemoryIndexProvider.CurrentMemoryIndex].CrosBiCrosMode.Position == CrosBiCrosMode.BiCros;

        public int InitialValue => CrosFeature.BiCrosBalance.Position;

        #endregion

        #region Instrument to Instrument Communication

        /// <summary>
        /// CrosDeviceType belongs to the instrument on CurrentSide; for the other side the type is
        /// flipped. Example: type Right, viewed from the left side, asked for FittingSide.Right,
        /// flips to Left and returns the translated left text. Any type other than Right flips to
        /// Right.
        /// </summary>
        private string GetInstrumentCrosName(FittingSide side)
        {
            CrosDeviceType instrumentCrosType = CrosFeature.CrosDeviceType;
            if (CurrentSide != side)
            {
                instrumentCrosType = instrumentCrosType == CrosDeviceType.Right ? CrosDeviceType.Left : CrosDeviceType.Right;
            }

            return instrumentCrosType == CrosDeviceType.Right ?
                UITranslator.GetString(ProFitStringKeys.gui_right) : UITranslator.GetString(ProFitStringKeys.gui_left);
        }

        #endregion

        #region Balance Control Integration

        public DelegateCommand BalanceValueChangedCommand
        {
            get
            {
                // Created once and reused. The parameter must be a SliderTickData; a tick whose
                // Param is not an IOptionAdjustmentChoice is ignored.
                return _balanceValueChangedCommand ??= new DelegateCommand(o =>
                {
                    if (((SliderTickData)o).Param is IOptionAdjustmentChoice old)
                    {
                        old.IsSelected = true;
                    }
                });
            }
        }

        #endregion

        #region Cros Bi/Cros Mode Adjustment View Model

        private BinauralOptionAdjustmentCompositeViewModel _crosBiCrosModeAdjustment;

        public BinauralOptionAdjustmentCompositeViewModel CrosBiCrosModeAdjustment
        {
            get { return _crosBiCrosModeAdjustment; }
            set { this.SetProperty(ref _crosBiCrosModeAdjustment, value); }
        }

        private AdjustmentInfo<CrosBiCrosMode> GetCrosModeAdjustment(IFittingInstrument fi)
        {
            // The ?. short-circuits the whole chain, so a missing virtual hearing aid yields a
            // null adjustment. The mode is read from the instrument's own CurrentPresetIndex.
            IAdjustment<CrosBiCrosMode> adjustment = fi.VirtualHearingAid?
                                                       .GetComponent<ICrosFeature>()
                                                       .FeaturePresets[fi.CurrentPresetIndex]
                                                       .CrosBiCrosMode;

            AdjustmentUndoTextInfo undoTextInfo = new(UITranslator.GetString(ProFitStringKeys.Cros_CrosBiCros_gui_change_cros_bicros_mode),
                                                      false,
                                                      UndoTextTypeOption.UseBaseText);

            // The preset index goes into the session note because the mode is kept per preset,
            // unlike the balance.
            ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustmentDetails sessionNotesAdjustmentDetails =
                ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustmentDetailsFactory
                                                                .CreateSessionNotesAdjustmentDetails(
                                                                    ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustment.CrosBiCrosMode,
                                                                    fi.CurrentPresetIndex);

            return CreateAdjustmentInfo(adjustment, undoTextInfo, sessionNotesAdjustmentDetails);
        }

        #endregion

        #region Balance Control Adjustment View Model

        private BinauralOptionAdjustmentCompositeViewModel _balanceControlAdjustment;

        public BinauralOptionAdjustmentCompositeViewModel BalanceControlAdjustment
        {
            get { return _balanceControlAdjustment; }
            private set { SetProperty(ref _balanceControlAdjustment, value); }
        }

        /// <summary>
        /// The balance sits on the feature itself, not on a preset, so its session note carries no
        /// preset index. The adjustment is resolved through Instruments by fi's side rather than
        /// from fi directly.
        /// </summary>
        private AdjustmentInfo<int> GetBalanceControlAdjustment(IFittingInstrument fi)
        {
            return new AdjustmentInfo<int>(adjustment: GetBalanceAdjustment(fi.Side.ToFittingSide()),
                                           undoTextInfo: new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Cros_BalanceControl_gui_balance_control),
                                                                                    false,
                                                                                    UndoTextTypeOption.UseBaseText),
                                           sessionNotesDetails: ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustmentDetailsFactory
                                                                                                                              .CreateSessionNotesAdjustmentDetails(
                                                                                                                                  ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustment.BiCrosBalanceControl));
        }

        private IAdjustment<int> GetBalanceAdjustment(FittingSide side)
        {
            return Instruments[side].VirtualHearingAid?.GetComponent<ICrosFeature>().BiCrosBalance;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A mode change in any preset can affect BiCrosEnabled, so it is re-raised regardless of
        /// which preset changed.
        /// </summary>
        private void CrosBiCrosModeAdjustment_PositionChangeAttempted(object sender, PositionChangedEventArgs<CrosBiCrosMode> e) => UpdateEnabledStates();

        #endregion

        #region Activation

        protected override void SetActive()
        {
            base.SetActive();
            _currentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;

            // Subscribes to the balance of the feature on CurrentSide and to the mode of every
            // preset, so changes in presets other than the current one are noticed too.
            CrosFeature.BiCrosBalance.PositionChanged += BiCrosBalanceOnPositionChanged;
            foreach (ICrosFeaturePreset preset in CrosFeature.FeaturePresets)
            {
                preset.CrosBiCrosMode.PositionChanged += CrosBiCrosModeAdjustment_PositionChangeAttempted;
            }

            // Raises BiCrosEnabled once on activation so bindings read the current mode.
            UpdateEnabledStates();
        }

        /// <summary>
        /// Rebuilds the ticks from e.NewPosition rather than the choices' IsSelected, then raises
        /// BalanceOptions so the slider redraws with the new selection.
        /// </summary>
        private void BiCrosBalanceOnPositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            _balanceOptions = CalculateBalanceOptionsForPosition(e.NewPosition);
            OnPropertyChanged(nameof(BalanceOptions));
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            // Removes every handler SetActive added; otherwise an inactive view would keep raising
            // property changes.
            CrosFeature.BiCrosBalance.PositionChanged -= BiCrosBalanceOnPositionChanged;
            foreach (ICrosFeaturePreset preset in CrosFeature.FeaturePresets)
            {
                preset.CrosBiCrosMode.PositionChanged -= CrosBiCrosModeAdjustment_PositionChangeAttempted;
            }

            _currentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
        }

        #endregion

        #region Event Handlers

        private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e) => UpdateEnabledStates();

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e) => UpdateEnabledStates();

        #endregion

        #region Private Helpers

        /// <summary>
        /// Re-raises BiCrosEnabled so bindings read it again from the current memory's preset.
        /// </summary>
        private void UpdateEnabledStates() => OnPropertyChanged(nameof(BiCrosEnabled));

        #endregion

        #region Overriden Methods

        protected override void RefreshAdjustmentViewModels()
        {
            // The base refresh runs first; both adjustment view models are then rebuilt through
            // factories using BinauralEnablingMode.OR, with the getter methods supplying each
            // instrument's adjustment.
            base.RefreshAdjustmentViewModels();

            CrosBiCrosModeAdjustment = RefreshAdjustmentViewModel(CrosBiCrosModeAdjustment,
                                                                  new OptionAdjustmentViewModelFactory<CrosBiCrosMode>(BinauralEnablingMode.OR),
                                                                  GetCrosModeAdjustment);

            BalanceControlAdjustment = RefreshAdjustmentViewModel(BalanceControlAdjustment,
                                                                  new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR),
                                                                  GetBalanceControlAdjustment);

            // Cleared only after BalanceControlAdjustment is replaced, so the next BalanceOptions
            // read builds ticks from the new adjustment and its IsSelected flags.
            _balanceOptions = null;
            OnPropertyChanged(nameof(BalanceOptions));
            UpdateEnabledStates();
        }

        #endregion
    }
}
