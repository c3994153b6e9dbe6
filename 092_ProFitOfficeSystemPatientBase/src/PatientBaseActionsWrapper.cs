/*
 * Exposes a sequence of PatientBase actions as IActions, building a new action wrapper on every
 * index lookup.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase
{
	public class PatientBaseActionsWrapper : IActions
	{
		public PatientBaseActionsWrapper(IEnumerable<IPatientBaseAction> actions)
		{
			// The sequence is copied into a list once, so Count and GetAction work on that fixed
			// snapshot.
			_actions = actions.ToList();
		}

		public int Count
		{
			get
			{
				return _actions.Count;
			}
		}

		public IAction GetAction(int index)
		{
			return new PatientBaseActionWrapper(_actions[index]);
		}

		public bool IsSet()
		{
			return _actions != null;
		}

		private IList<IPatientBaseAction> _actions;
	}
}
