using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentMediators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFactories
{
    /// <summary>
    /// Factory to create BooleanAdjustmentViewModels where the mediator should, besides changing the boolean adjustment, clear BLE bonds.
    /// </summary>
    internal class ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentViewModelFactory : BooleanAdjustmentViewModelFactory
    {
        #region Constructor(s)

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="fittingDataManager">Fitting data manager holding data relevant to this fitting.</param>
        public ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentViewModelFactory(
            FittingDataManager fittingDataManager)
        {
            _fittingDataManager = fittingDataManager.ThrowIfNull(nameof(fittingDataManager));
        }

        #endregion Constructor(s)

        #region Field(s)

        private readonly FittingDataManager _fittingDataManager;

        #endregion Field(s)

        #region BooleanAdjustmentViewModelFactory

        /// <inheritdoc />
        public override BooleanAdjustmentMediator CreateBooleanAdjustmentMediator(Func<bool> applyChangesBinaurally,
            Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // The mediator always receives a callback returning false, so the binaural setting
            // passed in is ignored and only an explicit Both request applies to both sides
            // together.
            return new ClearBleBondsAndAccessoryAssociationsBooleanAdjustmentMediator(_fittingDataManager, () => false,
                booleanAdjustmentInfos, eventTransactionManager);
        }

        #endregion BooleanAdjustmentViewModelFactory
    }
}
