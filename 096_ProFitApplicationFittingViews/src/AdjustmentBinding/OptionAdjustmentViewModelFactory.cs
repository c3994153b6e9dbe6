/*
 * Base factory for option adjustments. It creates one view model per side and a mediator shared by
 * both sides, and it can merge the right and left view models into one binaural view model.
 * Settings held on the factory, such as the tooltip source, sorter, cancel function, enabling mode
 * and support for binaural differences, are read when a create method runs, so set them
 * beforehand. Subclasses override the protected merge, sort and child hooks to shape the merged
 * choice list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class OptionAdjustmentViewModelFactory<T> : IOptionAdjustmentViewModelFactory<T>
    {
        #region Constructors

        public OptionAdjustmentViewModelFactory(BinauralEnablingMode binauralEnablingLogic = BinauralEnablingMode.OR)
        {
            BinauralEnablingMode = binauralEnablingLogic;
            AdjustmentName = string.Empty;
            AreBinauralDifferencesSupported = false;
            ChoiceToolTipSource = ToolTipSource.Default;
        }

        #endregion Constructors

        #region Public Properties

        public string AdjustmentName { get; set; }
        public bool AreBinauralDifferencesSupported { get; set; }
        public ToolTipSource ChoiceToolTipSource { get; set; }

        /// <summary>
        /// Handed as is to each mediator made by CreateOptionAdjustmentMediator; it may be null.
        /// </summary>
        public CancelPositionChangeFunc<T>? CancelPositionChangeFunc { get; set; }

        /// <summary>
        /// Read only when binaural differences are unsupported, where it is passed to the merged
        /// view model.
        /// </summary>
        public BinauralEnablingMode BinauralEnablingMode;

        public Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> Sorter
        {
            get
            {
                // Falls back to the virtual SortChoices when no sorter was set, so a subclass
                // override takes effect. Setting null restores that fallback.
                return _sorter ?? SortChoices;
            }
            set
            {
                _sorter = value;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public virtual OptionAdjustmentViewModel<T> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<T> mediator, AdjustmentInfo<T> adjustmentInfo)
        {
            // The null-forgiving hearing-aid access runs only when preset tracking is on;
            // otherwise preset is null.
            var preset = adjustmentInfo.TracksPresetEnabled ? fi.VirtualHearingAid!.GetEnvironmentsAdjustment(adjustmentInfo.PresetIndex) : null;

            return new OptionAdjustmentViewModel<T>(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource, Sorter, preset);
        }

        public virtual OptionAdjustmentMediator<T> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos,
            IEventTransactionManager eventTransactionManager)
        {
            return new OptionAdjustmentMediator<T>(
                applyChangesBinaurally,
                mediatedAdjustmentInfos,
                eventTransactionManager,
                CancelPositionChangeFunc);
        }

        /// <summary>
        /// Creates a Merged, Binaural version of the provided option contexts
        /// </summary>
        /// <param name="optionContexts">the contexts to create the binaural version from</param>
        /// <param name="mediator">the parent mediator</param>
        /// <returns>BinauralOptionAdjustmentContext in which the choices and values are the union of the contexts. Should there be a presence of differences in available options that are not supported, null is returned.</returns>
        public BinauralOptionAdjustmentViewModel<T>? CreateBinauralOptionAdjustmentViewModel(Pair<OptionAdjustmentViewModel<T>> optionContexts, OptionAdjustmentMediator<T> mediator)
        {
            BinauralOptionAdjustmentViewModel<T>? binauralOption = null;

            // A pair not supported on both sides yields null, and neither side view model is
            // touched.
            if (optionContexts.SupportedSide != FittingSide.Binaural)
            {
                return null;
            }

            // Here the merged constructor may throw NotSupportedException. Both side view models
            // are then disposed and null is returned, so the caller must not use them afterwards.
            if (!AreBinauralDifferencesSupported)
            {
                try
                {
                    binauralOption = new BinauralOptionAdjustmentViewModel<T>(mediator, optionContexts.Right, optionContexts.Left, BinauralEnablingMode);
                }
                catch (NotSupportedException)
                {
                    optionContexts.Left.Dispose();
                    optionContexts.Right.Dispose();

                    binauralOption = null;
                }
            }
            else
            {
                // SortChoices is passed directly here, not the Sorter property. The lambda builds
                // a child adjustment for a given position through the overridable hook.
                binauralOption = new BinauralOptionAdjustmentViewModel<T>(mediator, optionContexts.Right, optionContexts.Left,
                    MergeChoices, SortChoices,
                    (position) => GetMergedChildAdjustment(optionContexts, mediator, position));
            }
            return binauralOption;
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual IEnumerable<NGIOptionAdjustmentChoice<T>> MergeChoices(
               IEnumerable<NGIOptionAdjustmentChoice<T>> rightChoices,
               IEnumerable<NGIOptionAdjustmentChoice<T>> leftChoices)
        {
            // Right choices keep their order, and left choices are appended only when their
            // position is absent on the right. For example, right {1,2} and left {2,3} give 1,2,3,
            // with 2 taken from the right. The queries are lazy.
            var rightPositions = rightChoices.Select(o => o.Position);
            var leftChoicesNotInRightChoices = leftChoices.Where(o => !rightPositions.Contains(o.Position));

            return rightChoices.Concat(leftChoicesNotInRightChoices)
                .Cast<NGIOptionAdjustmentChoice<T>>();
        }

        /// <summary>
        /// Keeps the input order by default.
        /// </summary>
        protected virtual IEnumerable<NGIOptionAdjustmentChoice<T>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<T>> choices)
        {
            return choices;
        }

        /// <summary>
        /// By default the merged view model's child callback yields null for every position.
        /// </summary>
        protected virtual NGIOptionAdjustmentViewModel<T>? GetMergedChildAdjustment(Pair<OptionAdjustmentViewModel<T>> optionContexts, OptionAdjustmentMediator<T> parentMediator, T position)
        {
            return null;
        }

        #endregion Protected Methods

        #region Private fields

        private Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> _sorter;

        #endregion Private fields
    }
}
