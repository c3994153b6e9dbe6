/*
 * Defines option adjustment view model factories that differ in how they sort choices and which
 * view model or mediator they create. The preset environment factory keeps the fitting
 * instruments, parent preset indexes and service provider for subclasses, orders environments by a
 * fixed table in PresetUtils and builds preset environment mediators that copy IsNameMediated. The
 * string ID and telecoil factories attach the parent preset's environments adjustment to their
 * view models, the string ID one only when the adjustment tracks preset enabling. The taper
 * factory orders choices by taper in either direction.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{

    /// <summary>
    /// Base for preset environment factories; subclasses reuse its protected instruments, preset
    /// indexes and service provider.
    /// </summary>
    internal class PresetEnvironmentOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<EnvironmentName>
    {
        #region Constructors

        public PresetEnvironmentOptionAdjustmentViewModelFactory(IReadOnlyPair<IFittingInstrument> fittingInstruments,
            Pair<int?> parentMemoryIndexes, IServiceProvider serviceProvider) : base(BinauralEnablingMode.OR)
        {
            // IsNameMediated starts true and is copied into each mediator when it is created, so a
            // later change affects only mediators made afterwards.
            AreBinauralDifferencesSupported = true;
            FittingInstruments = fittingInstruments;
            ParentPresetIndexes = parentMemoryIndexes;
            ServiceProvider = serviceProvider;
            IsNameMediated = true;
        }

        #endregion Constructors

        #region Protected properties

        protected IReadOnlyPair<IFittingInstrument> FittingInstruments { get; private set; }

        protected Pair<int?> ParentPresetIndexes { get; private set; }

        protected IServiceProvider ServiceProvider { get; private set; }
        #endregion Protected properties

        #region Internal Properties
        internal bool IsNameMediated { get; set; }
        #endregion Internal Properties
        #region Protected methods

        /// <summary>
        /// Sort environment options in same order as preset environment editing view.
        /// </summary>
        protected override IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>> choices)
        {
            // Each choice's position is looked up in PresetUtils.OrderedEnvironmentNames and
            // choices are ordered by the value found, so the order follows that table rather than
            // the enum values.
            return choices.OrderBy(choice => PresetUtils.OrderedEnvironmentNames[choice.Position]);
        }

        #endregion Protected methods

        #region Public methods

        public override OptionAdjustmentViewModel<EnvironmentName> CreateOptionAdjustmentViewModel(IFittingInstrument fi,
            OptionAdjustmentMediator<EnvironmentName> mediator, AdjustmentInfo<EnvironmentName> adjustmentInfo)
        {
            // Passes the inherited Sorter, where the phone support subclass passes SortChoices
            // directly.
            return new PresetEnvironmentOptionAdjustmentViewModel(adjustmentInfo.PresetIndex,
                mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment,
                ChoiceToolTipSource, Sorter);
        }

        public override OptionAdjustmentMediator<EnvironmentName> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
            Pair<AdjustmentInfo<EnvironmentName>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // Mediator shares this factory's instruments, parent preset indexes, service provider
            // and cancel function.
            return new PresetEnvironmentOptionAdjustmentMediator(applyChangesBinaurally, FittingInstruments,
                mediatedAdjustmentInfos, ParentPresetIndexes, eventTransactionManager, ServiceProvider, CancelPositionChangeFunc)
            {
                IsNameMediated = IsNameMediated
            };
        }

        #endregion Public methods
    }

    /// <summary>
    /// Option adjustment view model factory for string ID enumerated types.
    /// 
    /// Intentionally left without a generic type limit, to facilitate non StringID enumerated types, if necessary 
    /// </summary>
    public class NGStringIDOptionAdjustmentViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
    {
        #region Constructors

        public NGStringIDOptionAdjustmentViewModelFactory() : base(BinauralEnablingMode.OR)
        {
        }

        #endregion Constructors

        #region Public methods

        public override OptionAdjustmentViewModel<T> CreateOptionAdjustmentViewModel(IFittingInstrument fi,
            OptionAdjustmentMediator<T> mediator, AdjustmentInfo<T> adjustmentInfo)
        {
            // When the adjustment does not track preset enabling, no parent memory adjustment is
            // looked up and null is passed.
            var parentMemoryAdjustment = adjustmentInfo.TracksPresetEnabled ? PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, adjustmentInfo.PresetIndex) : null; 
            return new StringIDOptionAdjustmentViewModel<T>(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment,
                AdjustmentName, ChoiceToolTipSource, Sorter, parentMemoryAdjustment);
        }

        #endregion Public methods
    }

    /// <summary>
    /// Orders choices by their Taper value, ascending unless constructed otherwise.
    /// </summary>
    internal class TaperSortedOptionAdjustmentViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
    {
        #region Protected fields

        protected bool _isAscending;

        #endregion Protected fields

        #region Protected methods

        protected override IEnumerable<NGIOptionAdjustmentChoice<T>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<T>> choices)
        {
            // isAscending false gives descending order, e.g. tapers 1, 3, 2 become 3, 2, 1.
            if (!_isAscending)
            {
                return choices.OrderByDescending(choice => choice.Taper);
            }
            return choices.OrderBy(choice => choice.Taper);
        }
        #endregion Protected methods

        #region Constructors
        public TaperSortedOptionAdjustmentViewModelFactory(bool isAscending = true) : base(BinauralEnablingMode.OR)
        {
            _isAscending = isAscending;
        }
        #endregion Constructors
    }

    internal class TelecoilAndMicrophoneAttenuationAdjustmentViewModelFactory : VisibilityEnabledOptionAdjustmentViewModelFactory<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel>
    {
        public TelecoilAndMicrophoneAttenuationAdjustmentViewModelFactory()
        {

        }

        /// <summary>
        /// Create a view model with the parent memory's environments adjustment wired in.
        /// </summary>
        public override OptionAdjustmentViewModel<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel> CreateOptionAdjustmentViewModel(IFittingInstrument fi,
            OptionAdjustmentMediator<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel> mediator, AdjustmentInfo<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel> adjustmentInfo)
        {
            // Unlike the string ID factory, the parent preset's environments adjustment is looked
            // up unconditionally.
            var parentMemoryAdjustment = PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, adjustmentInfo.PresetIndex);
            return new OptionAdjustmentViewModel<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel>(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment,ChoiceToolTipSource, Sorter, parentMemoryAdjustment, true);
        }

        protected override IEnumerable<NGIOptionAdjustmentChoice<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<PRINOZO.VirtualFitting.Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel>> choices)
        {
            // Choices appear in ascending order of their attenuation level position.
            return choices.OrderBy(o=>o.Position);
        }
    }
}
