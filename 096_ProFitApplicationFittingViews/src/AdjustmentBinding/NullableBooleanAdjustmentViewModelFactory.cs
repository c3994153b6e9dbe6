/*
 * Creates the nullable boolean parts for an adjustment pair: one view model per side, one mediator
 * shared by both sides, and a binaural view model that wraps the right and left view models. The
 * Name and tooltip delegate set on the factory are read each time a side view model is created.
 */
using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    internal class NullableBooleanAdjustmentViewModelFactory : INullableBooleanAdjustmentViewModelFactory
    {
        #region Constructors

        public NullableBooleanAdjustmentViewModelFactory()
        {
            Name = string.Empty;
            // The default tooltip returns an empty string for any adjustment and side, so view
            // models always get a callable delegate.
            GetToolTip = (adj, side) => string.Empty;
        }

        public NullableBooleanAdjustmentViewModelFactory(BinauralIsSelectedMode binauralSelectionMode)
        {
            Name = string.Empty;
            GetToolTip = (adj, side) => string.Empty;
            _binauralSelectionMode = binauralSelectionMode;
        }
        #endregion Constructors

        #region Public Properties

        public string Name { get; set; }
        public GetToolTip<int> GetToolTip { get; set; }

        #endregion Public Properties

        /// <summary>
        /// Only the second constructor sets this; the parameterless one leaves the enum at its
        /// default value.
        /// </summary>
        protected BinauralIsSelectedMode _binauralSelectionMode;

        #region Public Methods

        public virtual NullableBooleanAdjustmentViewModel CreateBooleanAdjustmentViewModel(IFittingInstrument fi, NullableBooleanAdjustmentMediator mediator, FittingSide side, AdjustmentInfo<int> adjustmentInfo)
        {
            // The preset environment adjustment is fetched only when the adjustment tracks the
            // preset. Otherwise the view model gets null and the hearing aid is not read.
            var preset = adjustmentInfo.TracksPresetEnabled ? fi.VirtualHearingAid.GetEnvironmentsAdjustment(adjustmentInfo.PresetIndex) : null;

            return new NullableBooleanAdjustmentViewModel(mediator, side, adjustmentInfo.Adjustment, Name, GetToolTip, preset);
        }

        public virtual NullableBooleanAdjustmentMediator CreateBooleanAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // The caller's applyChangesBinaurally delegate is passed through unchanged, unlike the
            // factory that forces it to false.
            return new NullableBooleanAdjustmentMediator(
                applyChangesBinaurally,
                booleanAdjustmentInfos,
                eventTransactionManager);
        }

        public virtual INullableBooleanAdjustmentViewModel CreateBinauralBooleanAdjustmentViewModel(NullableBooleanAdjustmentMediator mediator, NullableBooleanAdjustmentViewModel rightContext, NullableBooleanAdjustmentViewModel leftContext)
        {
            return new BinauralNullableBooleanAdjustmentViewModel(
                mediator,
                rightContext,
                leftContext);
        }
        #endregion Public Methods
    }
}
