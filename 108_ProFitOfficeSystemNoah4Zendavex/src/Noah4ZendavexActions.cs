using System.Collections.Generic;
using System.Runtime.Versioning;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	[SupportedOSPlatform("windows")]
	internal class Noah4ZendavexActions : IActions
	{
		/// <summary>
		/// Built once from the given records; later changes on the service are not reflected.
		/// </summary>
		private readonly List<IAction> _actions = new();

		// cached instance - NOAH Data Api can only handle one result set at a time
		public Noah4ZendavexActions(INoah4ZendavexApi apiInstance, IEnumerable<SharedLib.Models.Action> actions)
		{
			foreach(var action in actions)
			{
				_actions.Add(new Noah4ZendavexAction(apiInstance, action));
			}
		}

		public int Count => _actions.Count;
		public IAction GetAction(int index)
		{
			return _actions[index];
		}

		// catch all method added in MIT Noah Api version 2, just returns true since result set valid
		// even if result set is empty (i.e. count zero)
		public bool IsSet()
		{
			return true;
		}
	}
}
