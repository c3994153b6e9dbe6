/*
 * Applies a boolean selection to every view model of a pair inside a single binaural event
 * transaction, whatever side is requested; previewing is not supported, since setting it does
 * nothing and reading it always returns false.
 */
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public class DefaultBooleanMediator : IAdjustmentMediator<bool>
	{
        private readonly IEventTransactionManager _eventTransactionManager;
        /// <summary>
        /// The constructor overwrites this placeholder pair, so the field holds whatever pair was
        /// passed in.
        /// </summary>
        private readonly Pair<IBooleanAdjustmentViewModel> _booleanVMs = new Pair<IBooleanAdjustmentViewModel>(null, null);
		public DefaultBooleanMediator(IEventTransactionManager eventTransactionManager, Pair<IBooleanAdjustmentViewModel> vms)
		{
            _eventTransactionManager = eventTransactionManager;
            _booleanVMs = vms;
        }

		public void SetIsSelected(FittingSide side, bool value)
		{
            // All assignments share one transaction, opened with a null context; the using block
            // closes it even if a setter throws.
            using (_eventTransactionManager.CreateBinauralEventTransaction(null))
            {
                foreach (var booleanVM in _booleanVMs.Enumerate())
                {
                    booleanVM.IsSelected = value;
                }
            }
        }

		public void SetIsPreviewed(FittingSide side, bool value)
		{}

		public bool IsPreviewed(FittingSide side)
		{ return false; }
	}
}
